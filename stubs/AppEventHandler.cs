// Stand-in for the app's rewarded-video ad service: there is no ad network. No video is available
// unless a test's own call makes one so; showing an ad only records that it was shown.
public static class AppEventHandler {

	// Set only by a test.
	public static bool rewardedVideoLoaded;
	public static bool rewardedAdShown;

	public static bool isRewardedAdmobAvailable()
	{
		return rewardedVideoLoaded;
	}

	public static void showAdMobRewardedAd()
	{
		rewardedAdShown = true;
	}
}
