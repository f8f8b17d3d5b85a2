/*
 * Handles the game-over buttons by posting notifications: return to menu, or play again, which on
 * mobile goes through a rewarded ad when one is available.
 */
using UnityEngine;
using System.Collections;

public class GameOver : MonoBehaviour {

	private Notification message;
	private BoolNotification videoMessage;

	void Start()
	{
		message = new Notification(NotificationType.OnPressedReturnToMenu);
		videoMessage = new BoolNotification(NotificationType.OnVideoShown, false);
	}

	void OnClick()
	{
		if (UICamera.currentTouch != null && UICamera.currentTouch.current != null)
		{
			string buttonName = UICamera.currentTouch.current.name;
			if (buttonName == "PlayAgain")
			{
				if (Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.Android)
				{
					// Continue posts OnVideoShown true after 0.1 s; without an ad, OnVideoShown
					// false is posted at once.
					if (AppEventHandler.isRewardedAdmobAvailable())
					{
						StartCoroutine("Continue");
						AppEventHandler.showAdMobRewardedAd();
					}
					else
					{
						videoMessage.varBool = false;
						NotificationCenter.defaultCenter.postNotification(videoMessage);
					}
				}
				else
				{
					// One Notification object is reused, with its type switched before each post.
					message.type = NotificationType.OnPressedPlayAgain;
					NotificationCenter.defaultCenter.postNotification(message);
				}
			}
			else if (buttonName == "ReturnToMenu")
			{
				message.type = NotificationType.OnPressedReturnToMenu;
				NotificationCenter.defaultCenter.postNotification(message);
			}
		}
	}

	IEnumerator Continue()
	{
		yield return new WaitForSeconds(0.1f);
		videoMessage.varBool = true;
		NotificationCenter.defaultCenter.postNotification(videoMessage);
	}
}
