/*
 * Runs on enable and shows the achievement tile for the pending offer. An offer already in the
 * seen list is cleared first, and an empty result hides the tile.
 */
using UnityEngine;

public class ShopAchievementTileEnabler : MonoBehaviour 
{
    public ShopAchievementOfferTileHandler ShopAchievementTile;

    public void OnEnable()
    {
		string pendingOffer = GameData.Instance.CurrentlyDisplayedAchievementOffer;
		if (GameData.Instance.GetSeenSpecialOfferIds().Contains(pendingOffer))
		{
			GameData.Instance.CurrentlyDisplayedAchievementOffer = string.Empty;
			pendingOffer = string.Empty;
		}
		if (string.IsNullOrEmpty(pendingOffer))
		{
			ShopAchievementTile.Hide();
		}
		else
		{
			ShopAchievementTile.Show(pendingOffer);
		}
    }
}
