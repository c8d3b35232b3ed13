/*
 * Fills one live-event tournament result tile from a server end message and lets the player claim
 * its reward. setTournamentResult is the entry point: it stores the message that every other
 * method reads, sets the title, picks the reward tier, works out the new league, shows position
 * and best time, and starts a coroutine that builds the background scene. claimReward later grants
 * currency or opens the chest popup, saves the league change and sends an analytics event.
 * claimCompleted runs either directly or from the chest popup's continue button; it adds rank
 * points and rebuilds the live-event tiles.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class TournamentResultTileHandler : MonoBehaviour {

	[Serializable]
	public struct LeagueInfo {

		public Sprite[] leagueEmblems;
		public Color leaugeColor;
	}

	public Text titleText;

	public Text playerTournamentPositionText;
	public Text playerBestTimeText;
	public GameObject loadingIndicator;
	public RawImage backgroundRawImage;
	public GameObject claimButton;

	[Header("League Info")]
	public Image leagueInfoBar;
	public Text leagueInfoText;
	public GameObject promoteArrow;
	public GameObject demoteArrow;
	public Image leagueEmblemImage;

	/// <summary>
	/// Indexed by the league index that updateLeagueInfo settles on, so it needs an entry for each
	/// league that promotion or demotion can reach.
	/// </summary>
	public LeagueInfo[] leaguesInfo;

	[Header("Rewards")]
	public Image chestRewardImage;
	public Text chestNameText;
	public Image currencyRewardImage;
	public Text currencyRewardAmountText;
	public Text rankPointsAmountText;

	public Sprite coinsImage;
	public Sprite gemsImage;

	/// <summary>
	/// Set by setTournamentResult and read by every other method, so none of them should run before
	/// it.
	/// </summary>
	private SWIMManager.TournamentEndMessage _tournamentMessage;

	/// <summary>
	/// Tier chosen by updateReward; claimReward, claimCompleted and the analytics event all grant
	/// or report from this same value.
	/// </summary>
	private TournamentReward _playerReward;

	/// <summary>
	/// Starts as the stored league and then holds the league after promotion or demotion;
	/// leagueProgression saves it and the analytics event reports it.
	/// </summary>
	private int _currentLeagueIndex = 0;

	/// <summary>
	/// Instances this tile placed under the shared background root; OnDestroy destroys them.
	/// </summary>
	private GameObject _environmentObject;
	private GameObject _enemiesObject;

	private void setTitle() {

		// Keys are built from type and level, e.g. HORDE at level 2 gives HORDE_TITLE_LEVEL_2; any
		// other event type gets an empty title.
		switch (_tournamentMessage.tcfg.eventType)
		{
			case "HORDE":
				titleText.text = Localizer.text("HORDE_TITLE_LEVEL_" + _tournamentMessage.tcfg.eventLevel.ToString());
				break;
			case "BOSSFIGHT":
				titleText.text = Localizer.text("BOSSFIGHT_TITLE_LEVEL_" + _tournamentMessage.tcfg.eventLevel.ToString());
				break;
			default:
				titleText.text = string.Empty;
				break;
		}
	}

	private void updateReward() {
	
		// eventLevel is 1-based, so level minus one indexes the per-level league and reward
		// tables.
		int leagueIndex = GameData.Instance.getTournamentLeagueIndex(_tournamentMessage.tcfg.eventType, (_tournamentMessage.tcfg.eventLevel - 1));
		List<TournamentReward> tournamentRewards = LeaderboardController.Instance.getTournamentRewards(leagueIndex, (_tournamentMessage.tcfg.eventLevel - 1));

		_playerReward = new TournamentReward();

		int playerPosition = _tournamentMessage.bp;

		// Tiers are scanned in list order and the first whose lastPosition exceeds the zero-based
		// position wins: with lastPositions 1, 3, 10 and bp 2, the second tier is chosen. If none
		// match, the empty reward built above stays.
		for (int i = 0; i < tournamentRewards.Count; i++)
		{
			if (playerPosition < tournamentRewards[i].lastPosition)
			{
				_playerReward = tournamentRewards[i];
				break;
			}
		}

		// Hide every reward widget first so only the branch for this reward type shows any; other
		// reward types show only rank points.
		chestRewardImage.gameObject.SetActive(false);
		chestNameText.gameObject.SetActive(false);
		currencyRewardImage.gameObject.SetActive(false);
		currencyRewardAmountText.gameObject.SetActive(false);

		switch (_playerReward.reward.rewardType) {

			case RewardType.REWARD_CHEST:
				// The chest asset is loaded by file name only to read its localized name and icon.
				TokenCurrencyChest pickedChest = Resources.Load<TokenCurrencyChest>(_playerReward.reward.getChestFilename());

				chestNameText.text = Localizer.text(pickedChest.ChestName);
				chestNameText.gameObject.SetActive(true);

				chestRewardImage.sprite = pickedChest.ChestIcon;
				chestRewardImage.gameObject.SetActive(true);
				break;
			case RewardType.REWARD_GEMS:
				currencyRewardImage.sprite = gemsImage;
				currencyRewardImage.gameObject.SetActive(true);
				currencyRewardAmountText.gameObject.SetActive(true);
				currencyRewardAmountText.text = string.Format("+{0}", _playerReward.reward.amount);
				break;
			case RewardType.REWARD_COINS:
				currencyRewardImage.sprite = coinsImage;
				currencyRewardImage.gameObject.SetActive(true);
				currencyRewardAmountText.gameObject.SetActive(true);
				currencyRewardAmountText.text = string.Format("+{0}", _playerReward.reward.amount);
				break;
		}

		rankPointsAmountText.text = string.Format("+{0}", _playerReward.rankPoints);
	}

	private IEnumerator setEnvironmentBackground()
	{

		loadingIndicator.SetActive(true);

		LiveEventsPanelHandler liveEventsPanel = FindObjectOfType<LiveEventsPanelHandler>();

		LiveEventsAllBackgroundsHandler allBackgroundsHandler = null;
		LiveEventHordeEnvironmentPrefabConfig[] enviroPrefabConfigs = null;

		string mapConfigName = LiveEventsController.getMapConfigName(_tournamentMessage.tid);

		string enemiesPrefabPath = string.Empty;
		string enviroPrefabPath = string.Empty;

		PlanetIds planetTypeId = PlanetIds.PLANET_RANDOM;

		// Horde levels name their own tile environment prefab in the level config; boss fights
		// leave the path empty and fall through to the planet lookup below.
		if (_tournamentMessage.tcfg.eventType == "HORDE")
		{
			allBackgroundsHandler = liveEventsPanel.HordeBackgroundsHandler;
			enviroPrefabConfigs = liveEventsPanel.LiveEventHordeEnvironments;

			enemiesPrefabPath = liveEventsPanel.LiveEventHordeEnemiesForLevelPrefabPath[_tournamentMessage.tcfg.eventLevel - 1];

			HordeLevelConfig hordeLevelConfig = Resources.Load<HordeLevelConfig>("Config/LiveEvents/Horde/" + mapConfigName);

			planetTypeId = hordeLevelConfig.planetTypeId;
			enviroPrefabPath = hordeLevelConfig.hordeTileEnviroPrefab;
		}
		else
		{
			allBackgroundsHandler = liveEventsPanel.BossFightsBackgroundsHandler;
			enviroPrefabConfigs = liveEventsPanel.LiveEventBossFightEnvironments;

			enemiesPrefabPath = liveEventsPanel.LiveEventBossFightEnemiesForLevelPrefabPath[_tournamentMessage.tcfg.eventLevel - 1];

			LiveEventLevelConfig bossFightLevelConfig = Resources.Load<LiveEventLevelConfig>("Config/LiveEvents/BossFight/" + mapConfigName);
			planetTypeId = bossFightLevelConfig.planetTypeId;
		}

		// Fallback: take the first environment config whose planet matches the level's planet. A
		// horde config with no prefab also lands here.
		if (enviroPrefabPath == string.Empty)
		{
			for (int i = 0; i < enviroPrefabConfigs.Length; i++)
			{
				if (enviroPrefabConfigs[i].PlanetId == planetTypeId)
				{
					enviroPrefabPath = enviroPrefabConfigs[i].EnvironmentPrefabPath;

					break;
				}
			}
		}

		// Each event level has its own background object, which every tile for that level shares.
		LiveEventsBackgroundHandler backgroundHandler = allBackgroundsHandler.Backgrounds[_tournamentMessage.tcfg.eventLevel - 1].GetComponent<LiveEventsBackgroundHandler>();

		// Both loads start together so they run in parallel.
		ResourceRequest environmentAsyncObject = Resources.LoadAsync(enviroPrefabPath);
		ResourceRequest enemiesAsyncObject = Resources.LoadAsync(enemiesPrefabPath);

		while (!environmentAsyncObject.isDone && !enemiesAsyncObject.isDone)
		{
			yield return null;
		}

		// Only the first tile for this background fills the root. Later tiles reuse what is
		// already there and ask Unity to unload assets no longer referenced.
		if (backgroundHandler.EnvironmentSceneRoot.transform.childCount == 0)
		{

			_environmentObject = (GameObject)GameObject.Instantiate(environmentAsyncObject.asset, backgroundHandler.EnvironmentSceneRoot.transform);
			_environmentObject.SetActive(true);

			_enemiesObject = (GameObject)GameObject.Instantiate(enemiesAsyncObject.asset, backgroundHandler.EnvironmentSceneRoot.transform);
			_enemiesObject.SetActive(true);
		}
		else
		{
			Resources.UnloadUnusedAssets();
		}

		// The background camera renders into a texture, which the tile shows through its RawImage.
		Camera camera = backgroundHandler.NoLeaderboardsCameraObject.GetComponent<Camera>();

		camera.gameObject.SetActive(true);

		backgroundRawImage.texture = camera.targetTexture;

		loadingIndicator.SetActive(false);
	}

	public void setTournamentResult(SWIMManager.TournamentEndMessage endMessage)
	{
		// Stored first because every step below reads it.
		this._tournamentMessage = endMessage;

		setTitle();

		// These fill state that claiming uses later: the reward tier and the new league index.
		updateReward();
		updateLeagueInfo();

		// bp is zero-based, so first place shows as 1.
		playerTournamentPositionText.text = (_tournamentMessage.bp + 1).ToString();

		// sv counts hundredths of a second: sv 7525 gives 75250 ms, that is 1 minute 15.25
		// seconds, shown as 01:15.25.
		TimeSpan timeSpan = System.TimeSpan.FromMilliseconds(_tournamentMessage.sv * 10);
		playerBestTimeText.text = string.Format("{0:00}:{1:00.00}", (int)timeSpan.TotalMinutes, timeSpan.Seconds + (((float)(timeSpan.Milliseconds)) / 1000));

		StartCoroutine(setEnvironmentBackground());
	}

	public void setButtonId(int buttonId)
	{
	}

	private void sendTournamentEndEvent()
	{
		SWRVE.EventBuilder eb = new SWRVE.EventBuilder();

		eb.AddParam("name", _tournamentMessage.tcfg.eventType + " LEVEL " + _tournamentMessage.tcfg.eventLevel);
		// Chests are reported by reward name, other rewards by enum name.
		eb.AddParam("rewardType", _playerReward.reward.rewardType.Equals(RewardType.REWARD_CHEST) ? _playerReward.reward.rewardName : _playerReward.reward.rewardType.ToString());
		eb.AddParam("amount", _playerReward.reward.amount);
		eb.AddParam("rankPoints", _playerReward.rankPoints);
		eb.AddParam("league", _currentLeagueIndex);

		SWRVE.SendEvent("liveEvent.seasonEnd", eb);
	}

	private void updateLeagueInfo()
	{
		promoteArrow.SetActive(false);
		demoteArrow.SetActive(false);

		int playerPosition = _tournamentMessage.bp;

		_currentLeagueIndex = GameData.Instance.getTournamentLeagueIndex(_tournamentMessage.tcfg.eventType, (_tournamentMessage.tcfg.eventLevel - 1));

		// Positions 0 to 2 promote unless the league index is already 4, and position 16 or worse
		// demotes unless it is 0. For example, league 2 with bp 1 becomes league 3 and shows
		// LEAGUE_TOURNAMENT_PROMOTION_4.
		if ((playerPosition >= 0 && playerPosition < 3) && _currentLeagueIndex < 4)
		{
			_currentLeagueIndex++;

			promoteArrow.SetActive(true);

			// The arrow bobs 10 units up and back in local space, looping.
			Hashtable ht = iTween.Hash("easeType", iTween.EaseType.linear, "y", 10f, "time", 0.75f, "islocal", true, "looptype", iTween.LoopType.pingPong);
			iTween.MoveTo(promoteArrow.gameObject, ht);

			leagueInfoText.text = Localizer.text("LEAGUE_TOURNAMENT_PROMOTION_" + (_currentLeagueIndex+1));
		}
		else if (playerPosition >= 16 && _currentLeagueIndex > 0)
		{
			_currentLeagueIndex--;

			demoteArrow.SetActive(true);

			Hashtable ht = iTween.Hash("easeType", iTween.EaseType.linear, "y", -10f, "time", 0.75f, "islocal", true, "looptype", iTween.LoopType.pingPong);
			iTween.MoveTo(demoteArrow.gameObject, ht);

			leagueInfoText.text = Localizer.text("LEAGUE_TOURNAMENT_DEMOTED_" + (_currentLeagueIndex+1));
		}
		else
		{
			leagueInfoText.text = Localizer.text("LEAGUE_TOURNAMENT_NAME_" + ( _currentLeagueIndex+1));
		}

		// Colour and emblem both use the league after the change.
		leagueInfoBar.color = leaguesInfo[_currentLeagueIndex].leaugeColor;

		// bp 0 gives emblem 0, bp 1 or 2 gives 1, and anything else gives 2.
		int emblemIndex = (playerPosition == 0) ? 0 : (playerPosition < 3) ? 1 : 2;
		leagueEmblemImage.sprite = leaguesInfo[_currentLeagueIndex].leagueEmblems[emblemIndex];
	}

	private void leagueProgression()
	{
		// Persists the league worked out in updateLeagueInfo for this event type and level.
		GameData.Instance.setTournamentLeagueIndex(_tournamentMessage.tcfg.eventType, _tournamentMessage.tcfg.eventLevel - 1, _currentLeagueIndex);
	}

	private void addRankPoints()
	{
		RankPointsHandler hud = FindObjectOfType<RankPointsHandler>();

		// The HUD gets the current total and then the total with the reward added. Both are read
		// before addPlayerRankPoints changes the stored value.
		hud.setRankPoints(GameData.Instance.getPlayerRankLevel(), GameData.Instance.getPlayerRankPoints(), 0.0f);
		hud.setRankPoints(GameData.Instance.getPlayerRankLevel(), (GameData.Instance.getPlayerRankPoints() + _playerReward.rankPoints), 1.0f);

		GameData.Instance.addPlayerRankPoints(_playerReward.rankPoints);
	}

	public void claimReward() {

		// Disabled at once so a second tap can't grant the reward twice.
		claimButton.GetComponent<Button>().interactable = false;

		// The result message is removed and the data saved before any reward is granted.
		GameData.Instance.RemoveTournamentMessages(_tournamentMessage.tid);
		GameData.Instance.clearLastLiveEventTournamentsResults();
		GameData.Instance.savePlayerData();

		string analyticsMethodName = "Tournament";
		// Source name passed with granted currency; unknown event types use the generic name.
		switch (_tournamentMessage.tcfg.eventType)
		{
			case "BOSSFIGHT":
				analyticsMethodName = "BossFightTournament";
				break;
			case "HORDE":
				analyticsMethodName = "HordeTournament";
				break;
		}

		switch (_playerReward.reward.rewardType) {
			case RewardType.REWARD_GEMS:
				GameData.Instance.addGems(_playerReward.reward.amount, analyticsMethodName);
				break;
			case RewardType.REWARD_COINS:
				GameData.Instance.addCoins(_playerReward.reward.amount, analyticsMethodName);
				break;
		}

		// Chests finish through the popup, where claimCompleted waits for its continue button; the
		// steps after this if run straight away.
		if (_playerReward.reward.rewardType == RewardType.REWARD_CHEST)
		{
			ChestOpeningPanelHandler chestOpeningPopup = ShopManager.Instance.ChestOpeningPanel;
			chestOpeningPopup.ChestsConfigs = new List<TokenCurrencyChest>()
			{
				Resources.Load<TokenCurrencyChest>(_playerReward.reward.getChestFilename())
			};
			chestOpeningPopup.SendPurchaseAnalytics = false;
			chestOpeningPopup.ContinueButtonAction = claimCompleted;
			chestOpeningPopup.gameObject.SetActive(true);
		}
		else
		{
			claimCompleted();
		}

		// These run in both paths, before the chest popup has been closed.
		leagueProgression();
		sendTournamentEndEvent();
	}

	private void claimCompleted() {

		addRankPoints();

		// Only first place counts toward the first-place trophy list.
		if (_tournamentMessage.bp == 0) {

			GameData.Instance.increaseTournament1stPlaceCount();
			TrophiesManager.SetListTrophyProgress(GameData.Instance.getTrophies().BeFirstInHordeTrophies, GameData.Instance.getTournament1stPlaceCount());
		}

		if (_tournamentMessage.bp < 3) {

			GameData.Instance.RegisterAchievementForOffer("AchievementOfferEventTop3");
		}

		// Rebuilding the tiles destroys this one too, and its OnDestroy then removes the
		// background objects it created.
		LiveEventsPanelHandler liveEventsPanel = FindObjectOfType<LiveEventsPanelHandler>();
		liveEventsPanel.DestroyTiles();
		liveEventsPanel.ReGenerate();
	}

	/// <summary>
	/// Only objects this tile instantiated are destroyed; a tile that reused an existing background
	/// leaves it alone.
	/// </summary>
	public void OnDestroy()
	{
		if (_environmentObject != null)
		{
			Destroy(_environmentObject);
		}

		if(_enemiesObject != null)
		{
			Destroy(_enemiesObject);
		}
	}
}
