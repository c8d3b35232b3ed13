/*
 * Shows the gem reward on the claim button and grants it when the popup closes.
 */
using UnityEngine;
using UnityEngine.UI;

public class GalaxyResetPopupHandler : MonoBehaviour
{
	public Text ClaimButtonText;
	public int gemsToClaim = 100;

	void Awake()
	{
		ClaimButtonText.text = Localizer.text("NEW_CAMPAING_CLAIM_BUTTON").Replace ("{0}", gemsToClaim.ToString ());
	}

	/// <summary>
	/// Any disabling of the popup grants the gems, clears the flag, saves and destroys it.
	/// </summary>
	void OnDisable()
	{
		GameData.Instance.addGems(gemsToClaim, "GalaxyReset", true);
		GameData.Instance.setShouldShowGalaxyResetPopup(false);
		GameData.Instance.savePlayerData();
		Destroy(gameObject);
	}
}
