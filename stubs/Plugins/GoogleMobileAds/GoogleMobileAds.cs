// Stand-in for the Google Mobile Ads SDK (GoogleMobileAds.Api): no ad fills, so loads fail, unless a test sets MobileAds.Fill.
using System;

namespace GoogleMobileAds.Api.Mediation
{
	public abstract class MediationExtras { }
}

namespace GoogleMobileAds.Api
{
	public static class MobileAds
	{
		// A test's own switch: ads load and a shown rewarded video rewards.
		public static bool Fill;
		public static string AppId { get; private set; }
		public static void Initialize(string appId) { AppId = appId; }
	}

	public class AdRequest
	{
		public class Builder
		{
			/// <summary>
			/// The extras are dropped here, while the real builder adds them to the request.
			/// </summary>
			public Builder AddMediationExtras(Mediation.MediationExtras extras) { return this; }
			public AdRequest Build() { return new AdRequest(); }
		}
	}

	public class AdFailedToLoadEventArgs : EventArgs
	{
		public string Message;
	}

	public class Reward : EventArgs
	{
		public string Type;
		public double Amount;
	}

	public abstract class Ad
	{
		protected bool loaded;
		public event EventHandler<EventArgs> OnAdLoaded, OnAdOpening, OnAdClosed, OnAdLeavingApplication;
		public event EventHandler<AdFailedToLoadEventArgs> OnAdFailedToLoad;

		public bool IsLoaded() { return loaded; }

		protected void Load()
		{
			// The answer comes at once from Fill, inside the load call; the real SDK loads over
			// the network and raises these events later.
			loaded = MobileAds.Fill;
			if (loaded) OnAdLoaded?.Invoke(this, EventArgs.Empty);
			else OnAdFailedToLoad?.Invoke(this, new AdFailedToLoadEventArgs { Message = "No fill" });
		}

		public void Show()
		{
			if (!loaded) return;
			loaded = false;
			OnAdOpening?.Invoke(this, EventArgs.Empty);
			Shown();
			OnAdClosed?.Invoke(this, EventArgs.Empty);
		}

		protected virtual void Shown() { }
	}

	public class InterstitialAd : Ad
	{
		public InterstitialAd(string adUnitId) { }
		public void LoadAd(AdRequest request) { Load(); }
		public void Destroy() { loaded = false; }
	}

	public class RewardBasedVideoAd : Ad
	{
		public static RewardBasedVideoAd Instance { get; } = new RewardBasedVideoAd();
		public event EventHandler<EventArgs> OnAdStarted;
		public event EventHandler<Reward> OnAdRewarded;

		public void LoadAd(AdRequest request, string adUnitId) { Load(); }

		protected override void Shown()
		{
			OnAdStarted?.Invoke(this, EventArgs.Empty);
			OnAdRewarded?.Invoke(this, new Reward { Type = "Reward", Amount = 1 });
		}
	}
}
