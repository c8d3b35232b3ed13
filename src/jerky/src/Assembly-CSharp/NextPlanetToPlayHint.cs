/*
 * Shows a toast naming the player's current mission, holds it for 2 seconds, fades it out over 0.5
 * seconds and then deactivates it.
 */
using UnityEngine;
using UnityEngine.UI;

public class NextPlanetToPlayHint : MonoBehaviour
{
	public Text HintText;

	public CanvasGroup CanvasGroup;

	public void Show()
	{
		GalaxyCampaign campaign = GameData.Instance.getCampaign();
		if (base.gameObject.activeSelf)
		{
			// If the toast is already showing, a position punch nudges it instead of showing it
			// fresh.
			iTween.PunchPosition(base.gameObject, iTween.Hash("amount", new Vector3(0f, -1f, 0f), "time", 0.5f, "delay", 0.1f));
		}
		HintText.text = string.Format(Localizer.text("YOUR_CURRENT_MISSION_IS_ON_PLANET"), campaign.GetPlayerCurrentMissionNumber());
		base.gameObject.SetActive(true);
		CanvasGroup.alpha = 1f;
		// Only value tweens are stopped, so a running punch keeps going while the fade restarts
		// from full alpha.
		iTween.Stop(base.gameObject, "value");
		iTween.ValueTo(base.gameObject, iTween.Hash("from", 1f, "to", 0f, "time", 0.5f, "delay", 2f, "easeType", iTween.EaseType.easeInOutSine, "onupdate", "updateAlpha", "oncomplete", "animFinished"));
		AudioManager.Instance.playSound(SoundIds.SOUND_NOT_ENOUGH_CURRENCY);
	}

	protected void OnDisable()
	{
		iTween.Stop(base.gameObject);
		base.gameObject.SetActive(false);
	}

	private void updateAlpha(float value)
	{
		CanvasGroup.alpha = value;
	}

	private void animFinished()
	{
		base.gameObject.SetActive(false);
	}
}
