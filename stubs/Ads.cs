// Stands in for the ad network's SDK (rewarded and interstitial videos by ad unit id, and its answers about each one shown):
// it has no video to show, so each one is ready at once, reported watched to its end, and closed.
using System;

namespace Ads
{
	public enum AdEvent { Ready, Error, Completed, Incomplete, Dismissed }

	public static class AdNetwork
	{
		public static void ShowRewardedVideo(string adUnitId, Action<AdEvent> answer)
		{
			answer(AdEvent.Ready);
			answer(AdEvent.Completed);
			answer(AdEvent.Dismissed);
		}

		public static void ShowInterstitial(string adUnitId, Action<AdEvent> answer)
		{
			answer(AdEvent.Ready);
			answer(AdEvent.Dismissed);
		}
	}
}
