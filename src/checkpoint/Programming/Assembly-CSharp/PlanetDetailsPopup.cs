/*
 * Mission details popup on the map. SetMission stores the mission and fills the header, star
 * conditions, 3D previews and hint or boss name. The play button runs a guarded transition that
 * writes the session data for that mission, switches to the Game scene, sends analytics and saves.
 * After the tutorial, the Android back button closes the popup while it is enabled.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;

public class PlanetDetailsPopup : MonoBehaviour
{
	public Text HeaderText;
	public List<MissionStarUIHandler> MissionStars;
	public PlanetDetails3DPreview PlanetDetails3DPreview;
	public Hints3DPreview Hints3DPreview;
	public MenuStateManager MenuStateManager;
	public CheckInternetConnection CheckInternetConnection;
	public Text HintHeaderText;
	public Text HintDescriptionText;
	public GameObject PlayButtonSprite;
	private Mission currentMission;
	private int currentMissionNumber;
	private BossFightConfig currentBossFightConfig;
	void OnEnable()
	{
		if (GameData.Instance.isTutorialCompleted())
		{
			AndroidBackButtonManager.Instance.SetAndroidBackButton(ButtonClosePopupPressed);
		}
		// Pulses the play button down to 0.95 scale and back every 0.4 seconds, looping.
		iTween.ScaleTo(PlayButtonSprite, new Hashtable() { { "scale", new Vector3(0.95f, 0.95f, 0.95f) }, { "time", 0.4f }, { "islocal", true }, { "easetype", iTween.EaseType.easeInOutCubic }, { "looptype", iTween.LoopType.pingPong } });
	}

	void OnDisable()
	{
		if (GameData.Instance.isTutorialCompleted())
		{
			AndroidBackButtonManager.Instance.SetAndroidBackButton(null);
		}
	}

	public void SetMission(Mission mission, int missionNumber, BossFightConfig bossFightConfig)
	{
		GalaxyCampaign campaign = GameData.Instance.getCampaign();

		currentMission = mission;
		currentMissionNumber = missionNumber;
		currentBossFightConfig = bossFightConfig;

		HeaderText.text = "MISSION " + missionNumber;

		// Star conditions are indexed by MissionStars position, so the list needs at least as many
		// entries as there are star widgets.
		if (mission.StarsConditionsList != null && mission.StarsConditionsList.Count > 0)
			for (int i = 0; i < MissionStars.Count; i++)
				MissionStars[i].SetStarCondition(mission.StarsConditionsList[i], missionNumber);

		PlanetDetails3DPreview.SetMission(mission);

		string hintId = mission.HintId;
		if (string.IsNullOrEmpty(hintId))
			hintId = GameData.Instance.getCampaign().GetRandomMissionHint(missionNumber);
		Hints3DPreview.SetMission(bossFightConfig, hintId);

		if (bossFightConfig != null)
		{
			HintHeaderText.text = Localizer.text("BOSS_FIGHT");
			HintDescriptionText.text = campaign.GetBossName(missionNumber, true);
		}
		else
		{
			HintHeaderText.text = Localizer.text("HINT");
			HintDescriptionText.text = Localizer.text(hintId);
		}
	}

	public void ButtonClosePopupPressed()
	{
		this.gameObject.SetActive(false);
	}

	public void ButtonPlayPressed()
	{
		tryToTransitionToGame();
	}

	private void tryToTransitionToGame()
	{
		if (TransitionManager.Instance.isTransitioning())
			return;

		// When offline after the tutorial, the connection popup decides: if showPopup returns
		// true, the transition waits for its retry callback; otherwise it goes on. When online or
		// still in the tutorial, CheckSwimErrors must pass.
		if (!InternetConnectionManager.Instance.isConnected() && GameData.Instance.isTutorialCompleted())
		{
			if (CheckInternetConnection.showPopup(retryCheckConnection))
				return;
		}
		else if (!MenuStateManager.CheckSwimErrors())
			return;

		AudioManager.Instance.playSound(SoundIds.SOUND_BUTTONS);
		GameData.Instance.ResetFailureCountInCurrentMission();
		// Mission numbers start at 1 and level ids at 0, so mission 5 is level 4.
		int levelId = currentMissionNumber - 1;
		GameData.Instance.setSessionDataForLevel(levelId, currentMission, currentBossFightConfig);

		bool missionIsCompleted = GameData.Instance.isLevelCompleted(levelId);
		// Converts the stored zero-based session level back to a mission number.
		GameData.Instance.LastMissionNumberPlayedThisSession = GameData.Instance.getSessionLevel() + 1;
		GameData.Instance.setIsPlayingPreviousCompletedLevel(missionIsCompleted);

		TransitionManager.Instance.transitionTo("Game");

		GameData.Instance.setTotalMissionNo();

		SWRVE.SendEvent("mission.playbutton", null);
		SWRVE.SendUserAttributes();

		GameData.Instance.savePlayerData();
	}

	private void retryCheckConnection()
	{
		StartCoroutine(retryCheckConnectionCoroutine());
	}

	/// <summary>
	/// Waits 100 ms on the realtime helper and then reruns every check from the start.
	/// </summary>
	private IEnumerator retryCheckConnectionCoroutine()
	{
		yield return CoroutineUtils.Realtime.WaitFor100Ms;

		tryToTransitionToGame();
	}
}
