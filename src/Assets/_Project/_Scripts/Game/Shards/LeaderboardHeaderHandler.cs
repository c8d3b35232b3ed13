/*
 * Tints a leaderboard tab header and shows its dimming overlay only while the tab is inactive.
 */
using UnityEngine;
using UnityEngine.UI;

public class LeaderboardHeaderHandler : MonoBehaviour {
	public Image background;
	public GameObject inActiveEffect;

	public void SetActive(bool isActive, Color color) {
		this.background.color = color;
		this.inActiveEffect.SetActive(!isActive);
	}
}
