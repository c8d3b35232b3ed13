/*
 * Immediate-mode GUI redrawn each frame. With no ads manager, it offers only a button that creates
 * one. Otherwise it shows whether each ad type is ready and the outcome of the last show request,
 * with buttons to show ads or destroy this overlay.
 */
using UnityEngine;

// Debug overlay (console command "adsDebug"): the ads' state and buttons that show an interstitial or a rewarded video.
public class AdsDebugGUI : MonoBehaviour
{
	private string lastResult = string.Empty;

	public static void CreateMinimalAdsManager()
	{
		new GameObject("AdvertisementManager").AddComponent<AdvertisementManager>();
	}

	void OnGUI()
	{
		AdvertisementManager ads = AdvertisementManager.Instance;
		if (ads == null)
		{
			if (GUILayout.Button("Create ads manager"))
			{
				CreateMinimalAdsManager();
			}
			return;
		}

		GUILayout.Label("Interstitial ready: " + ads.HasInterstitial());
		GUILayout.Label("Rewarded video ready: " + ads.HasRewardedVideo());
		GUILayout.Label(lastResult);
		if (GUILayout.Button("Show interstitial"))
		{
			// The callback stores the outcome in lastResult, which the next OnGUI pass prints.
			ads.ShowInterstitial(success => lastResult = "Interstitial: " + success);
		}
		if (GUILayout.Button("Show rewarded video"))
		{
			ads.ShowRewardedVideo(success => lastResult = "Rewarded video: " + success);
		}
		if (GUILayout.Button("Close"))
		{
			Destroy(gameObject);
		}
	}
}
