using GoogleMobileAds.Api;
using UnityEngine;
using VGAppsFlyer;
using Xunit;
using static Game.Tests.Inspector;

// Rewarded videos through the Google Mobile Ads stand-in: no ad fills unless the test says so.
public class AdsTests
{
	[Fact]
	public void RewardedVideoIsOfferedOnlyOnceAnAdFillsAndThenRewardsThePlayer()
	{
		FrameLoop.Reset();
		Add<InternetConnectionManager>("InternetConnectionManager");
		Add<MainThreadExecManager>("MainThreadExecManager");
		Add<AdFadeManager>("AdFadeManager", "Fade", new GameObject("AdFade"));
		var ads = Add<AdvertisementManager>("AdvertisementManager");
		FrameLoop.Run(70);
		bool? watched = null;

		Assert.False(ads.HasRewardedVideo());
		ads.ShowRewardedVideo(result => watched = result);
		Assert.False(watched);

		try
		{
			MobileAds.Fill = true;
			FrameLoop.Run(150); // the manager asks again after its back-off
			Assert.True(ads.HasRewardedVideo());
			int tracked = AppsFlyerIntegration.Events.Count;

			ads.ShowRewardedVideo(result => watched = result);
			FrameLoop.Run(2);
			Assert.True(watched);
			Assert.Equal("ad_view_reward", AppsFlyerIntegration.Events[tracked].Key);
			Assert.Equal(1f, Time.timeScale);
		}
		finally { MobileAds.Fill = false; }
	}
}
