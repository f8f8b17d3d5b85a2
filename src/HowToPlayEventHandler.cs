/*
 * Takes every UI click; each plays a sound, skips the fade-in, releases the handler and loads
 * gameplay.
 */
using UnityEngine;

public class HowToPlayEventHandler : MonoBehaviour {
	
	public AudioSource ClickAudio;
	
	// Use this for initialization
	void Start () {
		UICamera.genericEventHandler = gameObject;
	}

	void OnClick()
	{
		ClickAudio.Play();
		SingletonPlayerPref.Instance.ShouldFadeIn = false;
		UICamera.genericEventHandler = null;
		Application.LoadLevel("GamePlay");
	}

}
