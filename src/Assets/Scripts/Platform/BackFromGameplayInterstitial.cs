using UnityEngine;

namespace Scripts.Game.Platform
{
	// Shows an interstitial ad when the menu opens after a mission (TransitionManager sets RequestShow on the way back).
	public class BackFromGameplayInterstitial : MonoBehaviour
	{
		public static bool RequestShow;

		void Start()
		{
			if (RequestShow && AdvertisementManager.Instance != null && AdvertisementManager.Instance.HasInterstitial())
			{
				RequestShow = false;
				AdvertisementManager.Instance.ShowInterstitial();
			}
		}
	}
}
