/*
 * Runs the end-of-mission results flow. showResults opens either the victory panel or the failure
 * screen and checks the single-mission coin trophies. On success, displayResults runs after five
 * real-time seconds or sooner if called directly. It shows the success screen, counts coins up
 * with iTween while a looped sound plays, awards stars, XP and gems, and sends a summary event.
 * Coin totals can then be doubled and tripled through rewarded videos, while Update toggles those
 * buttons. continuePressed closes the screen, updates trophies and hands off to the chest opening
 * panel.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ResultsScreenHandler : MonoBehaviour
{
	public FailureScreenHandler failureScreen;
	public GameObject victoryPanel;
	public LevelUpRewardPanel levelUpRewardPanel;
	public ChestOpeningPanelHandler chestOpeningPanel;
	public TokenCurrencyChest bossTokensChest;
	public TokenCurrencyChest passiveTokensChest;
	public List<GameObject> objectsToHide;

	[Header("Success Screen")]public GameObject successScreen;
	public GameObject objectiveTracker;
	public GameObject replayButton;
	public StarContainer[] starContainers = new StarContainer[3];
	public XpLevelProgressHandler xpLevelProgressHandler;
	public Text totalCoins;
	public Button doubleCoinsButton;
	public Button trippleCoinsButton;
	public GameObject doubleCoinsInfo;
	public Text totalGems;
	public Text totalCrystals;
	public GameObject SuccessScreenContinueButton;

	/// <summary>
	/// Handle of the five-second auto-continue coroutine, kept so displayResults can cancel it when
	/// it is reached another way.
	/// </summary>
	private Coroutine _autoContinueRoutine;
	private CanvasGroup _victoryGroup;
	private ParticleSystem _victoryParticles;
	private AudioSource _expLoopSound;
	private MissionTimerHandler _missionTimerHandler;
	/// <summary>
	/// Set by showResults before the object is activated, so Start can tell a real showing from
	/// scene load.
	/// </summary>
	private bool _isShown;
	private bool isSuccess;
	/// <summary>
	/// Coin total granted by the latest displayCoinsResults. It is the base every coin multiplier
	/// is applied to.
	/// </summary>
	private int _totalDisplayedCoins;
	/// <summary>
	/// Number of rewarded-video multiplications already applied: 0 allows doubling, 1 allows
	/// tripling, and 2 or more allows neither.
	/// </summary>
	private int _wasCoinsMultipliedCount;
	private bool _trippleCoinsEnabled;
	private bool _isBossLevel;

	public Color flagCenterActiveColor;
	public Color flagCenterInactiveColor;
	public Color flagActiveColor;
	public Color flagInactiveColor;
	public Color textActiveColor;
	public Color textInactiveColor;
	public Material shineMaterial;

	private void Awake()
	{

	}

	protected void Start()
	{
		// The handler starts hidden unless showResults already activated it, since that activation
		// is what runs Start the first time.
		if (!_isShown)
		{
			gameObject.SetActive(false);
		}

		// The counting loop source is taken from the first clip of the experience-loop sound specs
		// and forced to loop. It is stopped and restarted by the counting coroutines.
		_expLoopSound = SoundConfig.getSpecs(SoundIds.SOUND_EXP_LOOP).getSource(SoundConfig.getSpecs(SoundIds.SOUND_EXP_LOOP).sounds[0]);
		_expLoopSound.loop = true;
		_victoryGroup = victoryPanel.GetComponent<CanvasGroup>();
		_victoryParticles = victoryPanel.GetComponentInChildren<ParticleSystem>();
		AudioManager.Instance.playSound(SoundIds.SOUND_VICTORY_PANEL);

		_trippleCoinsEnabled = SWRVE.GetPlatformSpecificResourceAttribute("AdsRewardedVideos", "TrippleCoinsEnabled", false);
	}

	public void OnEnable()
	{
		// Each showing of the panel starts with no multiplier used.
		_wasCoinsMultipliedCount = 0;
	}

	void Update()
	{
		var isTutorialCompleted = GameData.Instance.isTutorialCompleted();

		if (successScreen.activeInHierarchy)
		{
			// Doubling is offered only after the tutorial, when no multiplier was used yet, some
			// coins were earned and a rewarded video is ready.
			doubleCoinsButton.gameObject.SetActive(isTutorialCompleted && _wasCoinsMultipliedCount == 0 && _totalDisplayedCoins > 0 && AdvertisementManager.Instance != null && AdvertisementManager.Instance.HasRewardedVideo());
			// Tripling is offered only after doubling succeeded once and the remote attribute
			// enables it.
			trippleCoinsButton.gameObject.SetActive(isTutorialCompleted && _wasCoinsMultipliedCount == 1 && _trippleCoinsEnabled && _totalDisplayedCoins > 0 && AdvertisementManager.Instance != null && AdvertisementManager.Instance.HasRewardedVideo());
		}
	}

	 public void multiplyCoinsPressed(int multiplication)
	{
		// Any value other than 2 or 3 is forced into that range, so 1 becomes 2 and 5 becomes 3.
		multiplication = Mathf.Clamp(multiplication, 2, 3);
		var SwrveWhereString = "doublecoins";
		if (multiplication == 3)
			SwrveWhereString = "tripplecoins";

		if (AdvertisementManager.Instance != null && AdvertisementManager.Instance.HasRewardedVideo())
		{
			var appsflyerArgs = new Dictionary<string, string>();
			appsflyerArgs.Add("where", SwrveWhereString);
			VGAppsFlyer.AppsFlyerIntegration.TrackEvent("ad_reward", appsflyerArgs);
			VGAppsFlyer.AppsFlyerIntegration.TrackEvent("ad_show", appsflyerArgs);

			// Coins are multiplied only inside the callback and only when the video reports
			// success. Failures still send the analytics event with success 0.
			AdvertisementManager.Instance.ShowRewardedVideo(success =>
			{
			    var swrveEventBuilder = new SWRVE.EventBuilder();
			    swrveEventBuilder.AddParam("placement", "reward");
			    swrveEventBuilder.AddParam("type", SwrveWhereString);
			    swrveEventBuilder.AddParam("success", success ? 1 : 0);
			    SWRVE.SendEvent("ads.watch", swrveEventBuilder);

				if (success)
				{
					multiplyPlayerCoins(multiplication);
				}
			});
		}
	}

	private void multiplyPlayerCoins(int multiplication)
	{
		_wasCoinsMultipliedCount++;

		// The grant is only the difference from what the player already has. With 100 base coins,
		// doubling sets the count to 1 and adds 100*(2-1)=100. Tripling then sets the count to 2
		// and adds 100*(3-2)=100, for 300 in total.
		GameData.Instance.addCoins(_totalDisplayedCoins * (multiplication - _wasCoinsMultipliedCount), "GameplayAds");
		GameData.Instance.savePlayerData();

		var tweens = GetComponents<iTween>();

		// Any count tween still running on this object is cut short by zeroing its time and
		// stepping it once. This way the new tween below starts from a settled label.
		foreach (var tween in tweens)
		{
			tween.time = 0f;
			tween.SendMessage("Update");
		}

		// The label counts from the previous multiple to the new one: for 100 coins tripled, it
		// goes from 200 to 300.
		iTween.ValueTo(gameObject, iTween.Hash(//
			"from", _totalDisplayedCoins * (multiplication - 1),   //
		    "to", _totalDisplayedCoins * multiplication,  //
		    "time", 1f,          //
		    "delay", 0.2f,          //
		    "easeType", global::iTween.EaseType.easeInOutSine,       //
		    "onupdate", "updateTotalCoins"  //
		));

		StartCoroutine(startCountingSound(0.2f));
		// The end sound lands at 1.2s, which is the 0.2s delay plus the 1s tween, and this time
		// the loop is always stopped.
		StartCoroutine(endCountingSound(1.2f, true));

		doubleCoinsInfo.SetActive(true);
		doubleCoinsInfo.GetComponentInChildren<Text>().text = "x" + multiplication;
	}

	public void continuePressed()
	{
		GameData.Instance.disableAndroidBackButton();
		// Stops pending count sounds and the auto-continue routine before the screen is hidden.
		StopAllCoroutines();
		_expLoopSound.Stop();
		_expLoopSound.loop = false;
		gameObject.SetActive(false);

		_isBossLevel = GameData.Instance.isBossLevel(GameData.Instance.getSessionLevel());

		checkTrophies(isSuccess);

		if (_isBossLevel)
		{
			// Boss levels open the boss token chest and every other level opens the passive token
			// chest, each as the only entry.
			chestOpeningPanel.ChestsConfigs = new List<TokenCurrencyChest> { bossTokensChest };
		}
		else
		{
			chestOpeningPanel.ChestsConfigs = new List<TokenCurrencyChest> { passiveTokensChest };
		}

		if (!GameData.Instance.CompletedCurrentLevelFirstTime)
		{
			// When the level was not just completed for the first time, the chest panel is told to
			// give exactly one token.
			chestOpeningPanel.ForcedTokensCount = 1;
		}
		chestOpeningPanel.gameObject.SetActive(true);
		HideContinueButtonTutorialHand();
	}

	private static void checkTrophies(bool isSuccess)
	{
		if (GameData.Instance.isWithoutRobotDeath())
		{
			TrophiesManager.SetTrophyProgressToCompleted(GameData.Instance.getTrophies().DontLetRobotDie);
		}

		if (GameData.Instance.isWithoutOverheat() && isSuccess)
		{
			TrophiesManager.AddListTrophyProgress(GameData.Instance.getTrophies().DontOverheatTrophies);
		}

		// Stays empty when the session planet is none of the four listed types, and that empty
		// string is passed as PLANET_ID.
		var planetTypeName = string.Empty;
        switch (GameData.Instance.getSessionPlanet())
        {
            case PlanetIds.PLANET_DESERT:
                planetTypeName = "DESERT";
                break;
            case PlanetIds.PLANET_ICE:
                planetTypeName = "ICE";
                break;
            case PlanetIds.PLANET_JUNGLE:
                planetTypeName = "JUNGLE";
                break;
            case PlanetIds.PLANET_LAVA:
                planetTypeName = "LAVA";
                break;
        }  

		if (GameData.Instance.getSessionArtifactCollected())
		{
			TrophiesManager.AddListTrophyProgress(GameData.Instance.getTrophies().GetArtifactsTrophies);
			TrophiesManager.AddListTrophyProgress(GameData.Instance.getTrophies().GetArtifactsFromPlanetTypeTrophies, 1, new Dictionary<string, string>() { { "PLANET_ID", planetTypeName } });

			// The planet number is one more than the session level, the same numbering
			// displayResults uses.
			var lastEpisodePlanetNumber = GameData.Instance.getSessionLevel() + 1;
			TrophiesManager.SetListTrophyProgress(GameData.Instance.getTrophies().GetArtifactFromPlanetTrophies, 1, new Dictionary<string, string> { { "PLANET_NUMBER", lastEpisodePlanetNumber.ToString() } });
		}

		if (isSuccess)
		{
			TrophiesManager.AddListTrophyProgress(GameData.Instance.getTrophies().EndPlanetTypeTrophies, 1, new Dictionary<string, string>() { { "PLANET_ID", planetTypeName } });
		}
	}

	public void showHiddenObjects()
	{
		for (int i = 0; i < objectsToHide.Count; i++)
		{
			objectsToHide[i].SetActive(true);
		}
	}

	private void updateTotalCoins(float value)
	{
		// Positive values get a "+" sign, while zero shows as "0". The float is truncated toward
		// zero, so 99.7 shows "+99".
		totalCoins.text = (value > 0) ? ("+" + (int)value) : (string.Empty + (int)value);
	}
	public void showResults(bool success)
	{
		isSuccess = success;

		GameData.Instance.disableAndroidBackButton();

		var effect = new Hashtable();
		effect.Add("easeType", global::iTween.EaseType.spring);
		effect.Add("scale", new Vector3(10, 10, 10));
		effect.Add("time", 0.5f);
		effect.Add("islocal", true);
		effect.Add("movetopath", false);

		// Must be set before SetActive(true) below, because that activation can run Start, which
		// hides the object when this flag is false.
		_isShown = true;
		_missionTimerHandler = FindObjectOfType<MissionTimerHandler>();

		gameObject.SetActive(true);

		for (int i = 0; i < objectsToHide.Count; i++)
		{
			objectsToHide[i].SetActive(false);
		}

		if (success)
		{
			failureScreen.gameObject.SetActive(false);
			victoryPanel.SetActive(true);
			GameData.Instance.setRootWindowOnStack(victoryPanel.gameObject);
			victoryPanel.transform.localScale = Vector3.one;
			iTween.ScaleFrom(victoryPanel, effect);
			AudioManager.Instance.playMusic(SoundIds.MUSIC_VICTORY_JINGLE);

			// Results open automatically after five seconds unless displayResults is called first.
			_autoContinueRoutine = StartCoroutine(delayedShowResults());
			GetComponent<PlayMusic>().enabled = true;
			LevelController.Instance.endGameEvents();
		}
		else
		{
			failureScreen.showFailureScreen();
			failureScreen.transform.localScale = Vector3.one;
			iTween.ScaleFrom(failureScreen.gameObject, effect);
			victoryPanel.SetActive(false);
			AudioManager.Instance.playMusic(SoundIds.MUSIC_FAIL_JINGLE);
		}

		var trophies = GameData.Instance.getTrophies();
		// This coin total is read again in displayCoinsResults. Here it only drives the coin
		// trophies.
		var totalCoinCount = GameData.Instance.getSessionMandatoryObjectivesCoins() +
						GameData.Instance.getSessionOptionalObjectivesCoins() +
						GameData.Instance.getSessionEnemyCoins();

		// The thresholds are independent: 450 coins completes both trophies, and 250 completes
		// only the first.
		if (totalCoinCount >= 200)
		{
			TrophiesManager.SetTrophyProgressToCompleted(trophies.GatherCoinsSingleMissionA);
		}

		if (totalCoinCount >= 400)
		{
			TrophiesManager.SetTrophyProgressToCompleted(trophies.GatherCoinsSingleMissionB);
		}
	}

	/// <summary>
	/// Waits in real time, so a paused or slowed game still advances to the results.
	/// </summary>
	IEnumerator delayedShowResults()
	{
		yield return CoroutineUtils.Realtime.WaitFor5000Ms;

		displayResults();
	}

	private void displayCoinsResults()
	{
		// Resets the label to "0", so a mission with no coins shows 0 and no count animation.
		updateTotalCoins(0f);

		var mandatoryObjectiveCoins = GameData.Instance.getSessionMandatoryObjectivesCoins();
		var optionalObjectiveCoins = GameData.Instance.getSessionOptionalObjectivesCoins();
		var enemyCoins = GameData.Instance.getSessionEnemyCoins();
		var totalCoinCount = mandatoryObjectiveCoins + optionalObjectiveCoins + enemyCoins;

		if (totalCoinCount > 0)
		{
			_totalDisplayedCoins = totalCoinCount;

			// Coins are granted at once, while the label catches up over 1s after a 1.4s delay.
			// The counting sound is timed to that window, from 1.4s to 2.4s.
			GameData.Instance.addCoins(totalCoinCount, "Gameplay");
			iTween.ValueTo(gameObject, iTween.Hash(//
							"from", 0,   //
							"to", totalCoinCount,  //
							"time", 1f,          //
							"delay", 1.4f,    //
							"easeType", global::iTween.EaseType.easeInOutSine,       //
							"onupdate", "updateTotalCoins"  //
							));

			StartCoroutine(startCountingSound(1.4f));

			var totalXp = xpLevelProgressHandler.GetTotalXp();
			// When XP will be counted next, the loop keeps playing so the XP count carries it on.
			// Otherwise it stops when the coin count ends.
			var isLastEventSound = true;
			if (totalXp > 0)
			{
				isLastEventSound = false;
			}

			StartCoroutine(endCountingSound(2.4f, isLastEventSound));
		}

		doubleCoinsInfo.SetActive(false);
	}

	private void showScreen(GameObject screen, float targetScale)
	{
		var effect = new Hashtable();
		effect.Add("easeType", global::iTween.EaseType.spring);
		effect.Add("scale", new Vector3(5.5f, 5.5f, 5.5f));
		effect.Add("time", 0.5f);
		effect.Add("islocal", true);
		effect.Add("movetopath", false);

		// The target scale is set first, because ScaleFrom animates from 5.5x back to whatever
		// scale the object holds now.
		screen.transform.localScale = new Vector3(targetScale, targetScale, targetScale);
		iTween.ScaleFrom(screen, effect);
		screen.gameObject.SetActive(true);
		GameData.Instance.setRootWindowOnStack(screen);

		// Runs before displayResults checks stars, so stars earned this run are already recorded
		// there.
		checkStarConditions();
		updateReplayButtonState();

		totalGems.text = "+" + GameData.Instance.getSessionGemCount();
		AudioManager.Instance.playSound(SoundIds.SOUND_RESULTS_PANEL_SHOW);

		if (screen == successScreen)
		{
			// The tutorial hand on Continue appears one second later and only for the success
			// screen.
			Invoke(nameof(ShowContinueButtonTutorialHand), 1);
		}
	}

	private void ShowContinueButtonTutorialHand()
	{
		if (!GameData.Instance.isTutorialCompleted())
		{
			TutorialManager.Instance.TutorialHandHandler.gameObject.SetActive(true);
			TutorialManager.Instance.SetTutorialHand(SuccessScreenContinueButton, new Vector2(0.35f, 0f));
		}
	}

	private void HideContinueButtonTutorialHand()
	{
		TutorialManager.Instance.TutorialHandHandler.gameObject.SetActive(false);
	}

	 public void displayResults()
	{
		_isBossLevel = GameData.Instance.isBossLevel(GameData.Instance.getSessionLevel());
		victoryPanel.GetComponent<Button>().enabled = false;

		// Cancels the pending auto-continue, so this method does not run a second time five
		// seconds after an early call.
		if (_autoContinueRoutine != null)
		{
			StopCoroutine(_autoContinueRoutine);
			_autoContinueRoutine = null;
		}

		victoryPanel.SetActive(false);
		gameObject.SetActive(true);
		// The XP bar records level and XP before addXp below changes them.
		xpLevelProgressHandler.SetLevelInformationBeforeAddXP(GameData.Instance.getPlayerLevel(), GameData.Instance.getPlayerXp());

		showScreen(successScreen, 1f);

		displayCoinsResults();

		StartCoroutine(startCountingSound(1.8f));

		var campaign = GameData.Instance.getCampaign();
		var difficultyData = GameData.Instance.GetDifficultyData();
		var planetNumber = GameData.Instance.getSessionLevel() + 1;
		var missionChapterNumber = GameData.Instance.getCampaign().GetMissionChapterNumber(planetNumber);
		// The last planet of a chapter is one before the next chapter's first planet. If chapter 3
		// starts at planet 11, planet 10 ends chapter 2.
		var lastChapterPlanetNumber = campaign.GetChapterFirstPlanetNumber(missionChapterNumber + 1) - 1;
		var isChapterEndPlanet = lastChapterPlanetNumber == planetNumber;

		bool AreStarsCollected = false;
		// True when any of the three star slots for this level is recorded, including stars set
		// this run by showScreen.
		for (int j = 0; j < 3; j++)
		{
			if (GameData.Instance.isMissionStarObtained(GameData.Instance.getSessionLevel(), j))
			{
				AreStarsCollected = true;
				break;
			}
		}

		if (isChapterEndPlanet && GameData.Instance.CompletedCurrentLevelFirstTime && AreStarsCollected)
		{
			TrophiesManager.SetListTrophyProgress(GameData.Instance.getTrophies().FinishChapterTrophies, missionChapterNumber);

			// Chapters 2, 5, 8 and 11 register the offer named after the following chapter, so
			// chapter 2 registers "AchievementOfferChapter3".
			if (missionChapterNumber == 2 || missionChapterNumber == 5 || missionChapterNumber == 8 || missionChapterNumber == 11)
				GameData.Instance.RegisterAchievementForOffer("AchievementOfferChapter" + (missionChapterNumber + 1));
		}

		// Performance feeds difficulty only when the mission belongs to the chapter the difficulty
		// data is currently tracking.
		if (difficultyData.CurrentChapterNumber == missionChapterNumber)
		{
			difficultyData.RegisterPlayerPerformance(GameData.Instance.getLowestHealthPercentage());
		}

		var totalXp = xpLevelProgressHandler.GetTotalXp();
		// Level is captured before addXp, so a difference afterwards means the player levelled up.
		var level = GameData.Instance.getPlayerLevel();

		GameData.Instance.addXp(totalXp);
		GameData.Instance.addGems(GameData.Instance.getSessionGemCount(), "Gameplay");

		var swrveEventBuilder = new SWRVE.EventBuilder();
		swrveEventBuilder.AddParam("receivedXP", totalXp);
		swrveEventBuilder.AddParam("playerLevel", GameData.Instance.getPlayerLevel());
		swrveEventBuilder.AddParam("givenSC", _totalDisplayedCoins);
		swrveEventBuilder.AddParam("missionId", GameData.Instance.getTotalMissionNo());
		SWRVE.SendEvent("mission.summary", swrveEventBuilder);
		SWRVE.SendUserAttributes(false);

		GameData.Instance.savePlayerData();

		if (level != GameData.Instance.getPlayerLevel())
		{
			levelUpRewardPanel.Show();
		}
	}

	IEnumerator startCountingSound(float delay)
	{
		yield return new WaitForSecondsRealtime(delay);
		// Stopping first makes the loop restart from the beginning even if it is already playing.
		_expLoopSound.Stop();
		AudioManager.Instance.playSound(_expLoopSound);
	}

	IEnumerator endCountingSound(float delay, bool stopLoopingSound)
	{
		yield return new WaitForSecondsRealtime(delay);
		if (stopLoopingSound)
		{
			_expLoopSound.Stop();
		}
		// The end sound always plays, while the loop is stopped only when no further count
		// follows.
		AudioManager.Instance.playSound(SoundIds.SOUND_EXP_LOOP_END);
	}

	IEnumerator scaleInItemCoroutine(GameObject item, float delay, int ElementIndex)
	{
		// The star icon stays hidden until its delay elapses in real time, then pops from 3x
		// scale.
		yield return new WaitForSecondsRealtime(delay);
		item.SetActive(true);
		var scaleArgs = new Hashtable();

		scaleArgs.Add("scale", Vector3.one * 3);
		scaleArgs.Add("time", 0.2f);
		scaleArgs.Add("ignoretimescale", true);
		scaleArgs.Add("easytype", " spring");

		iTween.ScaleFrom(item, scaleArgs);

		// Indices 0 to 2 each get their own star sound, and any other index plays none.
		switch (ElementIndex)
		{
			case 0:
				AudioManager.Instance.playSound(SoundIds.SOUND_RESULTS_PANEL_STAR_1);
				break;
			case 1:
				AudioManager.Instance.playSound(SoundIds.SOUND_RESULTS_PANEL_STAR_2);
				break;
			case 2:
				AudioManager.Instance.playSound(SoundIds.SOUND_RESULTS_PANEL_STAR_3);
				break;
		}
	}

	private void scaleInItem(GameObject item, float delay, int ElementIndex)
	{
		// Hidden right away so the icon does not show before its delayed pop-in.
		item.SetActive(false);
		StartCoroutine(scaleInItemCoroutine(item, delay, ElementIndex));
	}

	private void checkStarConditions()
	{
		var level = GameData.Instance.getSessionLevel();
		var starDelay = 1f;
		// Counts only entries with a condition script, so containers fill in order and skip empty
		// entries. starContainers needs one slot per scripted entry.
		var AcquiredStarIndex = 0;
		var starsCount = 0;
		var obtainedStarsCount = 0;
		var currentMission = GameData.Instance.GetCurrentMission();
		for (int i = 0; i < currentMission.StarsConditionsList.Count; i++)
		{
			var starCondition = currentMission.StarsConditionsList[i].StarConditionScript;

			if (starCondition)
			{
				currentMission.StarsConditionsList[i].SetStarConditionValue();
				starContainers[AcquiredStarIndex].description.text = starCondition.getDescription();
				// Read before setMissionStar, so a star earned this run still counts as not
				// obtained for the timer check below.
				var starObtained = GameData.Instance.isMissionStarObtained(level, AcquiredStarIndex);

				if (starCondition.getIsSuccess() && !starObtained)
				{
					// the star conditions is true, but the star was not obtained, therefor its a new star.
					GameData.Instance.setMissionStar(level, AcquiredStarIndex);
					updateFlagState(AcquiredStarIndex, true, true);
					scaleInItem(starContainers[AcquiredStarIndex].starIconSuccess.gameObject, starDelay, AcquiredStarIndex);
					// Each newly earned star pops 0.2s after the previous one, at 1s, 1.2s and
					// 1.4s.
					starDelay += 0.2f;
					starsCount++;
				}
				else
				{
					updateFlagState(AcquiredStarIndex, starObtained, false);
				}

				// The mission time is shown only for a timed star that was not held before this
				// run.
				if (!starObtained && starCondition.hasTimer())
				{
					starContainers[AcquiredStarIndex].timerText.text = Utils.timeInSecondsToHMS((long)_missionTimerHandler.getTimeElapsed(), true);
					starContainers[AcquiredStarIndex].timerText.transform.parent.gameObject.SetActive(true);
				}
				else
				{
					starContainers[AcquiredStarIndex].timerText.transform.parent.gameObject.SetActive(false);
				}

				if (starObtained)
				{
					obtainedStarsCount++;
				}

				AcquiredStarIndex++;
			}
		}

		// Stores how many stars were newly earned in this run, not the level total.
		GameData.Instance.LastMissionStarsObtained = starsCount;
	}

	private void updateFlagState(int flagIndex, bool isStarObtained, bool wasStarObtainedThisFight)
	{
		starContainers[flagIndex].description.color = isStarObtained ? textActiveColor : textInactiveColor;
		starContainers[flagIndex].starIconSuccess.gameObject.SetActive(isStarObtained);
		starContainers[flagIndex].starIconFail.gameObject.SetActive(!isStarObtained);
		starContainers[flagIndex].flagImage.color = isStarObtained ? flagActiveColor : flagInactiveColor;
		starContainers[flagIndex].flagCenterImage.color = isStarObtained ? flagCenterActiveColor : flagCenterInactiveColor;
		// The shine material marks only stars earned in this fight, and any other flag has its
		// material cleared.
		starContainers[flagIndex].starIconSuccess.material = wasStarObtainedThisFight ? shineMaterial : null;
		starContainers[flagIndex].flagImage.material = wasStarObtainedThisFight ? shineMaterial : null;
	}

	private void updateReplayButtonState()
	{
		replayButton.SetActive(false);

		// The replay button stays hidden during the tutorial and right after a first completion.
		if (!GameData.Instance.isTutorialCompleted() || GameData.Instance.CompletedCurrentLevelFirstTime)
		{
			return;
		}

		var level = GameData.Instance.getSessionLevel();
		// It is shown when any of the three stars for the level is still missing.
		for (var j = 0; j < 3; j++)
		{
			if (!GameData.Instance.isMissionStarObtained(level, j))
			{
				replayButton.SetActive(true);
				break;
			}
		}
	}

	public void replayMission()
	{
		gameObject.SetActive(false);
		// Leaves the results by transitioning to the "Game" scene.
		TransitionManager.Instance.transitionTo("Game");
	}
}
