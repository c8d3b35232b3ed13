/*
 * Registers and runs developer console commands for a Unity game, and lives as one persistent
 * singleton. Awake keeps the first instance across scene loads and registers each command name,
 * with its handler and help text, exactly once; any later copy destroys itself. Handlers get the
 * raw text typed after the command and turn it into numbers through the shared parse helpers,
 * which fall back to 0. Most handlers then change GameData or another manager singleton and often
 * save player data. A few fields carry state between calls: the cheat flags, the camera that
 * turnOffCamera hid, and the animations that turnOffAnimations disabled.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Purchasing;
using Fabric.Crashlytics;

public class ConsoleManager : MonoBehaviour
{

	/// <summary>
	/// Field initializers run before this body, so godModeRobo starts true and playerWeaponDamage
	/// starts at -1, while the three cheat flags start false.
	/// </summary>
	public ConsoleManager()
	{
		godMode = false;
		cooldownCheat = false;
		reloadCheat = false;
	}

	public static ConsoleManager Instance
	{
		get
		{
			return _instance;
		}
	}

	/// <summary>
	/// Maps each console name to a handler and help text. Handlers are either parameterless or take
	/// the argument string. The casts on static method groups pick which of these two registration
	/// forms is used. npop and npop1 run the same handler. setLowResolution is wrapped in a lambda
	/// so it fits the parameterless form.
	/// </summary>
	private void registerConsoleCommands()
	{
		ConsoleCommandManager.RegisterConsoleCommand("addCoins", addCoinsCmd, "Adds [X] coins to player profile call: addCoins [X]");
		ConsoleCommandManager.RegisterConsoleCommand("addGems", addGemsCmd, "Adds [X] gems to player profile call: addTokens [X]");
		ConsoleCommandManager.RegisterConsoleCommand("addXp", addXpCmd, "Adds [X] xp to player profile call: addXp [X]");
		ConsoleCommandManager.RegisterConsoleCommand("god", godModeCmd, "enable/disable god mode");
		ConsoleCommandManager.RegisterConsoleCommand("rgod", roboGodModeCmd, "enable/disable god mode for robo buddy");
		ConsoleCommandManager.RegisterConsoleCommand("cooldown", cooldownCmd, "enable/disable skills cooldowns");
		ConsoleCommandManager.RegisterConsoleCommand("reload", reloadCmd, "enable/disable reload cooldown");
		ConsoleCommandManager.RegisterConsoleCommand("svnRev", getSVNRevisionCmd, "Displays svn revision of current build");
		ConsoleCommandManager.RegisterConsoleCommand("unLvl", unlockLevelsCmd, "Unlock [X] next levels");
		ConsoleCommandManager.RegisterConsoleCommand("tokens", addTokensCmd, "Adds [X] tokens of every type");
		ConsoleCommandManager.RegisterConsoleCommand("rTokens", addRandTokensCmd, "Adds 0-6 (random amount) of tokens of every type");
		ConsoleCommandManager.RegisterConsoleCommand("dmg", setDamageCmd, "Sets player weapon damage to [X]");
		ConsoleCommandManager.RegisterConsoleCommand("resetProfile", resetProfileCmd, "Restart player profile");
		ConsoleCommandManager.RegisterConsoleCommand("killPlayer", killPlayerCmd, "Set player HP to 0");
		ConsoleCommandManager.RegisterConsoleCommand("logSpawners", logSpawnersCmd, "Display information about all Enemies Spawners");
		ConsoleCommandManager.RegisterConsoleCommand("push", sendExamplePushCmd, "Sends example push notification after 15s");
		ConsoleCommandManager.RegisterConsoleCommand("multipush", sendExampleMultiPushCmd, "Sends 3 example push notification with the same test id in a row after 15s");
		ConsoleCommandManager.RegisterConsoleCommand("unlockSkills", unlockActiveSkillsCmd, "Unlocks active skills");
		ConsoleCommandManager.RegisterConsoleCommand("armourTier", setArmourTierCmd, "Sets player armour tier to [X]");
		ConsoleCommandManager.RegisterConsoleCommand("roboTier", setRobotTierCmd, "Sets robot friend tier to [X]");
		ConsoleCommandManager.RegisterConsoleCommand("sendSwrveEvents", sendSwrveEvents, "Send buffered SWRVE events to server");
		ConsoleCommandManager.RegisterConsoleCommand("deeplink", deeplinkCmd, "Execute deeplink");
		ConsoleCommandManager.RegisterConsoleCommand("addStars", addStarsCmd, "Adds [X] stars");
		ConsoleCommandManager.RegisterConsoleCommand("setStarsOnMission", setStarsOnMissionCmd, "Sets [X] number of stars on [Y] Mission Number");
		ConsoleCommandManager.RegisterConsoleCommand("addGhost", addGhostCmd, "Spawn [X] PlayerGhosts");
		ConsoleCommandManager.RegisterConsoleCommand("removeGhost", removeGhostCmd, "Remove PlayerGhost");
		ConsoleCommandManager.RegisterConsoleCommand("removeGhosts", removeGhostsCmd, "Remove all PlayerGhosts");
		ConsoleCommandManager.RegisterConsoleCommand("killGhost", killGhostCmd, "Kills a PlayerGhost");
		ConsoleCommandManager.RegisterConsoleCommand("cutscenes", cutscenesCmd, "Enable / Disable cutscenes");
		ConsoleCommandManager.RegisterConsoleCommand("swrvePopups", swrvePopupsCmd, "enable/disable displaying SWRVE popups");
		ConsoleCommandManager.RegisterConsoleCommand("setWeapon", setActiveWeapon, "Set weapon [X] to player, [X] - weapon enum int ");
		ConsoleCommandManager.RegisterConsoleCommand("addRp", addRpCmd, "Adds [X] RankPoints");
		ConsoleCommandManager.RegisterConsoleCommand("resettroptut", resetTrophyTutorial, "reset trophy tutorial");
		ConsoleCommandManager.RegisterConsoleCommand("popoffer", showPopupOffer, "show offer with id [X]");
		ConsoleCommandManager.RegisterConsoleCommand("pingSWIM", pingSWIM, "returns SWIM response time [X] for command");
		ConsoleCommandManager.RegisterConsoleCommand("galreset", resetGalaxy, "shows galaxy progress reset popup");
		ConsoleCommandManager.RegisterConsoleCommand("camdist", camDistCmd, "sets the ingame Camera distance");
		ConsoleCommandManager.RegisterConsoleCommand("loadscene", loadScene, "loads scene [X]");
		ConsoleCommandManager.RegisterConsoleCommand("horde", hordeCmd, "Starts Horde mode");
		ConsoleCommandManager.RegisterConsoleCommand("tendmsg", tEndMsgCmd, "Sends Tournaments End Message");
		ConsoleCommandManager.RegisterConsoleCommand("tleague", tSetLeagueCmd, "Sets Tournament League (1-5)");

		ConsoleCommandManager.RegisterConsoleCommand("turnOffCamera", turnOffCameraCmd, "Turn Off selected camera");
		ConsoleCommandManager.RegisterConsoleCommand("turnOnCamera", turnOnCameraCmd, "Turn On selected camera");
		ConsoleCommandManager.RegisterConsoleCommand("setLowQuality", setLowQualityCmd, "Set Low Quality");
		ConsoleCommandManager.RegisterConsoleCommand("setHighQuality", setHighQualityCmd, "Set High Quality");
		ConsoleCommandManager.RegisterConsoleCommand("setUnlitMaterial", setUnlitMaterialCmd, "Set Unlit Material on all objects");

		ConsoleCommandManager.RegisterConsoleCommand("turnOffAnimations", turnOffAnimationsCmd, "Turn Off all animations");
		ConsoleCommandManager.RegisterConsoleCommand("turnOnAnimations", turnOnAnimationsCmd, "Turn On all animations");

		ConsoleCommandManager.RegisterConsoleCommand("setLowResolution", () => setLowResolution(), "Set Low Resolution");

		ConsoleCommandManager.RegisterConsoleCommand("disable", disableObjectsByName, "Disables first object on scene with specified name");
		ConsoleCommandManager.RegisterConsoleCommand("enable", enableObjectsByName, "Enables first object on scene with specified name");

		ConsoleCommandManager.RegisterConsoleCommand("unlockAchievement", unlockAchievementCmd, "Unlock selected achievement");
		ConsoleCommandManager.RegisterConsoleCommand("swimdebug", swimDebug, "Presents SWIM debug gui");

		ConsoleCommandManager.RegisterConsoleCommand("adsdebug", adsDebug, "Shows advertisement / offerwall debug panel");
		ConsoleCommandManager.RegisterConsoleCommand("rewvideo", showRewardVideo, "Displays reward based video ad");
		ConsoleCommandManager.RegisterConsoleCommand("intervideo", showInterstitialVideo, "Displays interstitial ad");
		ConsoleCommandManager.RegisterConsoleCommand("realads", setRealAds, "Sets true (no test/debug) ads for displaying");

		ConsoleCommandManager.RegisterConsoleCommand("openBaseBuilding", openBaseBuilding, "Open Base Building Level");
		ConsoleCommandManager.RegisterConsoleCommand("fakeBuy", FakeBuyCmd, "Fake buy made not in store");
		ConsoleCommandManager.RegisterConsoleCommand("fakeRestore", FakeRestorCmd, "Fake Restore And Generate New Special Offer");
		ConsoleCommandManager.RegisterConsoleCommand("repeatAutoRestore", RepeatAutoRestoreCmd, "Repeat Auto Restore");
		ConsoleCommandManager.RegisterConsoleCommand("showWelcOffer", ShowWelcOfferCmd, "Show welcome offer popup");

		ConsoleCommandManager.RegisterConsoleCommand("timeScale", setTimeScale, "Changes speed of game to [X], can be float, default is 1, call: timescale [X]");
		ConsoleCommandManager.RegisterConsoleCommand("fps", setFPS, "Changes target FPS to [X]");
		ConsoleCommandManager.RegisterConsoleCommand("crash", causeApplicationCrash, "Attepts to crash application on mobile devices");
		ConsoleCommandManager.RegisterConsoleCommand("ccrash", crashlyticsCrashCmd, "Crashlytics test Crash");
		ConsoleCommandManager.RegisterConsoleCommand("npop", delayedNativePopup1, "Test native popup with only ok button");
		ConsoleCommandManager.RegisterConsoleCommand("npop1", delayedNativePopup1, "Test native popup with only ok button");
		ConsoleCommandManager.RegisterConsoleCommand("npop2", delayedNativePopup2, "Test native popup with only ok button");
		ConsoleCommandManager.RegisterConsoleCommand("memchk", (Action)MemoryChecker.Spawn, "Spawns memory checker");
		ConsoleCommandManager.RegisterConsoleCommand("cpuinfo", (Action)CPUInfo.PrintCPUInfo, "Prints CPU Information to log");
		ConsoleCommandManager.RegisterConsoleCommand("dir", dirCmd, "list game directory contents");
		ConsoleCommandManager.RegisterConsoleCommand("rankup", (Action<string>)RankUpRewardPanel.testRankUp, "Displays this rank up panel with animations.");
		ConsoleCommandManager.RegisterConsoleCommand("achievementsUnlocked", (Action<string>)AchievementRewardPanel.testAchievementUnlock, "Displays temporary achievements.");
		ConsoleCommandManager.RegisterConsoleCommand("texmem", CheckTexturesMemory, "Logs texture memory information");
		ConsoleCommandManager.RegisterConsoleCommand("pushenable", PushEnable, "Triggers push registration");
		ConsoleCommandManager.RegisterConsoleCommand("explorer", DebugExplorerShow, "Shows Debug Explorer");
		ConsoleCommandManager.RegisterConsoleCommand("tropdata", (Action<string>)TrophiesManager.DebugListTrophyProgress, "Displays debug info about trophies");
		ConsoleCommandManager.RegisterConsoleCommand("tropprog", (Action<string>)TrophiesManager.DebugSetTrophyProgress, "Sets trophy [0] progress to [1]");
		ConsoleCommandManager.RegisterConsoleCommand("tropall", (Action<string>)TrophiesManager.DebugSetAllTrophiesProgress, "Sets all trophies progress to {0}");
		ConsoleCommandManager.RegisterConsoleCommand("tropredis", (Action)TrophiesManager.UpdateTrophiesSuccessfulPlayersAmounts, "Displays TrophyRoom data saved in REDIS");
		ConsoleCommandManager.RegisterConsoleCommand("tropdel", (Action)TrophiesManager.DebugResetTrophiesRedis, "Resets REDIS trophy database");

		ConsoleCommandManager.RegisterConsoleCommand("unlockmost", UnlockMost, "add gems coins skills cards");

		ConsoleCommandManager.RegisterConsoleCommand("changetime", ChangeTime, "change time get (server-local)");
		ConsoleCommandManager.RegisterConsoleCommand("changediftime", SetPlayerTimeDiff, "change player dif time");

		ConsoleCommandManager.RegisterConsoleCommand("getach", getAchievementOffersData, "Displays achievement offers data");
		ConsoleCommandManager.RegisterConsoleCommand("addachs", registerAchievementOffer, "Adds achievement with name [X] for offer");
		ConsoleCommandManager.RegisterConsoleCommand("addach", registerAchievementOfferIndex, "Adds achievement with index [X] for offer");
	}

	private void ChangeTime()
	{
		// Flips the flag on each call, so two calls restore the first state.
		GameData.Instance.getLocalTime = !GameData.Instance.getLocalTime ;
	}

	private void SetPlayerTimeDiff(string args)
	{
		// int.Parse throws on empty or non-numeric text, unlike the TryParse helpers below, so
		// this command needs a number.
		GameData.Instance.SetPlayerTimeDiff(int.Parse(args));
	}

	/// <summary>
	/// Runs several other commands in a row: about a billion coins and gems, ten more levels (which
	/// also starts a transition to MainMenu), and 14 stars. Then it gives every skill 787 tokens
	/// and marks each locked skill as bought, both in the normal list and in the list for skills
	/// bought before unlock.
	/// </summary>
	private void UnlockMost()
	{
		addCoinsCmd("999999999");
		addGemsCmd("999999999");
		unlockLevelsCmd("10");
		addStarsCmd("14");
		foreach (KeyValuePair<string, Skill> p in GameData.Instance.getSkills().SkillsDictionary) {
			GameData.Instance.addTokens(p.Key, 787);
			if (GameData.Instance.getSkills().SkillsDictionary[p.Key].IsLocked()) {
				GameData.Instance.AddBoughtSkillId(p.Key);
				GameData.Instance.AddBoughtBefourUnlockSkillId(p.Key);
			}
		}
	}

	private void resetGalaxy()
	{
		// Works only in the menu scene, where a MenuStateManager exists. The popup prefab is
		// loaded from Resources by the path the menu holds and placed next to the menu's regular
		// popup screen.
		MenuStateManager menu = FindObjectOfType<MenuStateManager>();

		if(menu)
		{
			string path = menu.galaxyResetPopupPrefabPath;
			GameObject popup = Instantiate(Resources.Load(path), menu.PopupScreen.transform.parent) as GameObject;
			popup.SetActive(true);
		}
		else
		{
			Debug.LogError("Cannot find MenuStateManager, are you sure you are in menu?");
		}

	}

	private void DebugExplorerShow()
	{
		// WakeUp can return null, so the console is shown only when an instance came back.
		VGConsole vgconsole = VGConsole.WakeUp();
		if (vgconsole != null)
		{
			vgconsole.ShowConsole();
		}
	}

	private void PushEnable()
	{
		// Registers for push first, then records that notifications are allowed.
		PushNotificationsManager.Instance.Register();
		GameData.Instance.allowedNotifications = true;
	}

	private void CheckTexturesMemory()
	{
	}

	void Awake()
	{
		// The first instance becomes the singleton, survives scene loads and registers the
		// commands. A duplicate from a reloaded scene is destroyed, so the commands are never
		// registered twice.
		if (!_instance)
		{
			_instance = this;
			DontDestroyOnLoad(_instance.gameObject);
			registerConsoleCommands();
		}
		else
		{
			Destroy(gameObject);
		}
	}

	void OnDestroy()
	{
		// Clears the static reference only when the singleton itself is destroyed, not when a
		// destroyed duplicate is.
		if (_instance.gameObject == gameObject)
		{
			_instance = null;
		}
	}

	/// <summary>
	/// With an argument, any number above 0 sets the flag true, and 0, a negative number or
	/// non-numeric text sets it false. With no argument it toggles. Examples: "1" gives true, "abc"
	/// gives false, and "" turns true into false.
	/// </summary>
	public static void getBoolFromArgs(string args, ref bool boolRef)
	{
		if (args.Length > 0)
		{
			int i;
			int.TryParse(args, out i);
			boolRef = i > 0;
		}
		else
		{
			boolRef = !boolRef; // swap
		}
	}

	/// <summary>
	/// TryParse leaves 0 when parsing fails, so "", "abc" and "1.5" all give 0, and "12" gives 12.
	/// </summary>
	public static int getIntFromArgs(string args)
	{
		int num = 0;
		int.TryParse(args, out num);
		return num;
	}

	/// <summary>
	/// float.TryParse follows the current culture's decimal separator, so "0.5" may read as 0 on
	/// devices that use a comma. Failed parses give 0.
	/// </summary>
	public static float getFloatFromArgs(string args)
	{
		float num = 0;
		float.TryParse(args, out num);
		return num;
	}

	/// <summary>
	/// The "Debug" tag and true flag are passed to GameData along with the amount. Non-numeric
	/// input adds 0.
	/// </summary>
	private void addCoinsCmd(string args)
	{
		GameData.Instance.addCoins(getIntFromArgs(args), "Debug", true);
	}

	private void addGemsCmd(string args)
	{
		GameData.Instance.addGems(getIntFromArgs(args), "Debug", true);
	}

	private void addXpCmd(string args)
	{
		GameData.Instance.addXp(getIntFromArgs(args));
	}

	private void addRpCmd(string args)
	{
		GameData.Instance.addPlayerRankPoints(getIntFromArgs(args));
	}

	/// <summary>
	/// Saves right away so the tutorial stays reset after a restart.
	/// </summary>
	private void resetTrophyTutorial()
	{
		GameData.Instance.tutorialTrophyRoomCompleted = false;
		GameData.Instance.savePlayerData();
	}

	private void showPopupOffer(string args)
	{
		// X is used directly as an index into the offer list, so it must lie between 0 and
		// Count-1.
		int i = getIntFromArgs(args);

		ShopOffer so = ShopOffersManager.Instance.ShopOffersList[i];

		Canvas canvas = FindObjectOfType<Canvas>();
		ShopOfferPopupHandler popup = FindObjectOfType<MenuStateManager>().ShopOfferPopup;
		// The popup is deactivated, reset to unit scale, given the offer and then activated again.
		// Reactivating it makes Unity run its enable callbacks with the new offer in place.
		popup.MainObject.SetActive(false);
		popup.transform.localScale = new Vector3(1, 1, 1);
		popup.SetDisplayedOffer(so);
		popup.MainObject.SetActive(true);
	}

	private void pingSWIM(string args)
	{
		SWIMLeaderboardData leaderboard = new SWIMLeaderboardData();
		// Each mode calls the leaderboard with the fixed value 1000 and ignores the callback
		// result. "get" or no argument reads the player's score, "set" writes score 0, and
		// "getscores" asks for records 0 to 50. Any other argument does nothing.
		float startDownload = Time.time;

		if (args == "get" || args.Length == 0)
		{
			leaderboard.GetPlayerScore(1000, (bool success, PlayerRecord record) =>
			{
				return;
			});
		}
		else if (args == "set")
		{
			leaderboard.SetScore(1000, 0, (bool success) =>
				{
			return;
				});
		}
		else if (args == "getscores")
		{
			leaderboard.GetScores(1000, 0, 50, (bool success, List<PlayerRecord> records) =>
			{
				return;
			});
		}

	}

	private void godModeCmd(string args)
	{
		// Updates the stored flag even when no object named "Player" is in the scene, so the flag
		// is already set when the player appears. It is applied only to a player that exists right
		// now.
		getBoolFromArgs(args, ref godMode);
		GameObject playerObj = GameObject.Find("Player");
		if (playerObj)
			playerObj.GetComponent<HealthHandler>().setGodMode(godMode);
	}

	private void roboGodModeCmd(string args)
	{
		// godModeRobo starts true, so the first "rgod" with no argument turns it off. "(Clone)" is
		// the suffix Unity adds to the name of an instantiated prefab copy.
		getBoolFromArgs(args, ref godModeRobo);
		GameObject roboObj = GameObject.Find("RobotFriend(Clone)");
		if (roboObj)
		{
			roboObj.GetComponent<HealthHandler>().setGodMode(godModeRobo);
		}

	}

	private void cooldownCmd(string args)
	{
		// After the flag changes, the running level's player skills are rebuilt. Outside a level
		// there is no LevelController, and only the flag changes.
		getBoolFromArgs(args, ref cooldownCheat);
		GameObject levelObj = GameObject.Find("LevelController");
		if (levelObj)
			levelObj.GetComponent<LevelController>().populatePlayerSkills();
	}

	private void reloadCmd(string args)
	{
		// Only the flag changes here. No object is updated.
		getBoolFromArgs(args, ref reloadCheat);
	}

	private void getSVNRevisionCmd()
	{
	}

	private void unlockLevelsCmd(string args)
	{
		// A zero, negative or non-numeric argument does nothing. Example: with highest completed
		// level 4 and X = 2, completed levels become 4 + 2 + 1 = 7, and the menu reloads.
		int i = ConsoleManager.getIntFromArgs(args);
		if (i > 0)
		{
			GameData.Instance.setCompletedLevels(GameData.Instance.getHighestCompletedLevel() + i + 1);
			TransitionManager.Instance.transitionTo("MainMenu");
		}
	}

	private void addTokensCmd(string args)
	{
		int amountF = ConsoleManager.getIntFromArgs(args);
		// Only positive amounts go on. Each unlocked skill gets the smaller of X and the tokens it
		// still needs to max. Example: X = 50 and 20 needed gives 20. Locked skills are skipped.
		if (amountF <= 0)
		{
			return;
		}
		Dictionary<string, Skill> skills = GameData.Instance.getSkills().SkillsDictionary;
		foreach (KeyValuePair<string, Skill> pair in skills)
		{
			if (!pair.Value.IsLocked())
			{
				int max = pair.Value.GetAmountOfTokensNeededToMax();
				int amount = Mathf.Min(amountF,max);
				GameData.Instance.addTokens(pair.Key, amount);
			}
		}
		GameData.Instance.SendSkillStatusEvent();
		GameData.Instance.savePlayerData();
	}

	private void addRandTokensCmd(string args)
	{

		Dictionary<string, Skill> skills = GameData.Instance.getSkills().SkillsDictionary;
		foreach (KeyValuePair<string, Skill> pair in skills)
		{
			if (!pair.Value.IsLocked())
			{
				// For each unlocked skill, reads the token need at level Levels - 2 from the
				// rarity specs of its upgrade prices. It then adds a random 0 to 4 tokens, because
				// Unity's int Range excludes the upper bound, capped by how far the current count
				// is from that need.
				RaritySpecs items = ListConfig<RaritySpecs,RarityIds>.getSpecs(pair.Value.UpgradePrices);
				int tokensNeededAtMax = items.getRequiredTokensAtLevel(pair.Value.Levels - 2);
				int tokenCount = GameData.Instance.getTokenCount(pair.Value.Id);
				int amount = Mathf.Min(UnityEngine.Random.Range(0, 5), tokensNeededAtMax - tokenCount);
				GameData.Instance.addTokens(pair.Value.Id, amount);
			}
		}
		GameData.Instance.SendSkillStatusEvent();
		GameData.Instance.savePlayerData();
	}

	private void setDamageCmd(string args)
	{
		GameObject playerObj = GameObject.Find("Player");
		if (playerObj == null)
		{
			return;
		}
		if (args.Length > 0 )
		{
			playerWeaponDamage = getIntFromArgs(args);
			playerObj.GetComponent<PlayerShootingHandler>().equipWeapon(GameData.Instance.getActiveWeapon());
		}
		else
		{
			WeaponSpecs weapon = playerObj.GetComponent<PlayerShootingHandler>().getSpecs();
		}
	}

	private void resetProfileCmd(string args)
	{
		// Resets progress first, then starts the first level on the fresh profile.
		GameData.Instance.resetPlayerProgress();
		GameData.Instance.startFirstLevel();
	}

	private void logSpawnersCmd(string args)
	{
	}

	private void camDistCmd(string args)
	{
		// Sets the camera follow's yOffset to X. Non-numeric input gives 0.
		float i = getFloatFromArgs(args);
		LevelController.Instance.mainCamera.GetComponent<CameraFollow>().yOffset = i;
	}

	private void loadScene(string args)
	{
		// The argument is passed as the scene name or path to Unity's scene loader.
		SceneManager.LoadScene(args);
	}

	private void sendExampleMultiPushCmd(string args) 
	{
		// Schedules three notifications (i = 0, 1, 2) under the same id, each 15 seconds out, with
		// the index in the text.
		for (int i = 0; i <= 2; i++)
		{
			PushNotificationsManager.Instance.ScheduleLocalNotification(LocalPushNotificationIds.NOTIFY_BASE_ATTACK, TimeSpan.FromSeconds(15), "Space Pioneer", "This is a test notification (" + i + ")");
		}
	}

	private void sendExamplePushCmd(string args)
	{
		// Defaults to 15 seconds. A positive argument replaces the delay and is added to the text.
		// Example: "30" sends "This is a test notification - after 30 sec." after 30 seconds. Zero
		// or non-numeric input keeps 15.
		int secs = 15;
		string message = "This is a test notification";

		if (args.Length > 0)
		{
			int send = ConsoleManager.getIntFromArgs(args);
			if (send > 0)
			{
				secs = send;
				message += " - after " + secs + " sec.";
			}
		}

		PushNotificationsManager.Instance.ScheduleLocalNotification(LocalPushNotificationIds.NOTIFY_TEST, TimeSpan.FromSeconds(secs), "Space Pioneer", message);
	}

	private void killPlayerCmd(string args)
	{
		GameObject playerObj = GameObject.Find("Player");
		if (playerObj == null)
		{
			return;
		}
		PlayerHealthHandler health = playerObj.GetComponent<PlayerHealthHandler>();
		// Kills by dealing the handler's own fatalDamage through the normal hit path, with default
		// damage type and no weapon id.
		health.getHit(Vector3.forward, health.fatalDamage, DamageType.TYPE_DEFAULT, null, false, string.Empty, WeaponIds.NOT_SET);
	}


	private void turnOffCameraCmd(string args)
	{
		try
		{
			Camera cameraToTurnOff;
			// "1" to "4" choose a camera by object name. Anything else uses CameraMain.main. A
			// missing object makes GetComponent throw, and the catch below logs it.
			switch (args)
			{
				case "1": cameraToTurnOff = GameObject.Find("Main Camera").GetComponent<Camera>(); break;
				case "2": cameraToTurnOff = GameObject.Find("UICamera").GetComponent<Camera>(); break;
				case "3": cameraToTurnOff = GameObject.Find("IngameUICamera").GetComponent<Camera>(); break;
				case "4": cameraToTurnOff = GameObject.Find("ShadowPass").GetComponent<Camera>(); break;
				default: cameraToTurnOff = CameraMain.main; break;
			}
			// The camera is kept before it is deactivated. GameObject.Find does not return
			// inactive objects, so turnOnCamera needs this stored reference to enable it again.
			cameraToTurnedOn = cameraToTurnOff;
			cameraToTurnOff.gameObject.SetActive(false);
		}
		catch (Exception e)
		{
			Debug.LogError("Console Command ERROR - no camera on scene: " + e.ToString());
		}
	}

	private void turnOnCameraCmd(string args)
	{
		try
		{
			// For "1" to "4", a camera kept by turnOffCamera is reused whatever number is given.
			// The search by name runs only when nothing is stored. The default case always
			// replaces the stored camera with CameraMain.main.
			switch (args)
			{
				case "1":
					if (cameraToTurnedOn == null)
					{
						cameraToTurnedOn = GameObject.Find("Main Camera").GetComponent<Camera>();
					}
					break;
				case "2":
					if (cameraToTurnedOn == null)
					{
						cameraToTurnedOn = GameObject.Find("UICamera").GetComponent<Camera>();
					}
					break;
				case "3":
					if (cameraToTurnedOn == null)
					{
						cameraToTurnedOn = GameObject.Find("IngameUICamera").GetComponent<Camera>();
					}
					break;
				case "4":
					if (cameraToTurnedOn == null)
					{
						cameraToTurnedOn = GameObject.Find("ShadowPass").GetComponent<Camera>();
					}
					break;
				default:
					cameraToTurnedOn = CameraMain.main;
					break;
			}

			cameraToTurnedOn.gameObject.SetActive(true);
		}
		catch (Exception e)
		{
			Debug.LogError("Console Command ERROR - no camera on scene: " + e.ToString());
		}
	}

	private void setLowQualityCmd(string args)
	{
		QualityManager.SetQualitySettings(0);
	}

	private void setHighQualityCmd(string args)
	{
		QualityManager.SetQualitySettings(2);
	}

	private void setUnlitMaterialCmd(string args)
	{
		// Renderers are found only on active objects. Setting .material gives each renderer its
		// own material instance, so the shared materials stay as they were.
		Shader shader = Shader.Find("Unlit/Texture");

		objectsOnTheScreen = FindObjectsOfType<MeshRenderer>();
		skinnedObjectsOnTheScreen = FindObjectsOfType<SkinnedMeshRenderer>();

		foreach (MeshRenderer obj in objectsOnTheScreen)
		{
			obj.material.shader = shader;
		}

		foreach (SkinnedMeshRenderer obj in skinnedObjectsOnTheScreen)
		{
			obj.material.shader = shader;
		}
	}

	private void turnOffAnimationsCmd(string args)
	{
		// The array is stored so turnOnAnimations re-enables exactly these components.
		animationsOfAllObjects = FindObjectsOfType<Animation>();

		foreach (Animation anim in animationsOfAllObjects)
		{
			anim.enabled = false;
		}
	}


	private void turnOnAnimationsCmd(string args)
	{
		// Uses the stored array when there is one, so it reaches the components turned off before.
		// Otherwise it searches the scene, which finds only active objects. Entries whose
		// gameObject tests as null are skipped.
		if (animationsOfAllObjects == null)
		{
			animationsOfAllObjects = FindObjectsOfType<Animation>();
		}
		foreach (Animation anim in animationsOfAllObjects)
		{
			if (anim.gameObject != null)
			{
				anim.enabled = true;
			}
		}
	}

	private void unlockActiveSkillsCmd(string args)
	{
		GameData.Instance.unlockAllActiveSkills();
	}

	private void setArmourTierCmd(string args)
	{
		// Non-numeric input sets tier 0. The value is stored and saved as given, with no range
		// check.
		int i = getIntFromArgs(args);
		GameData.Instance.playerArmourTier = i;
		GameData.Instance.savePlayerData();
	}

	private void setRobotTierCmd(string args)
	{
		int i = getIntFromArgs(args);
		GameData.Instance.robotTier = i;
		GameData.Instance.savePlayerData();
	}

	private void sendSwrveEvents(string args)
	{
		// Flushes the events the Swrve SDK has queued instead of waiting for its own send.
		SwrveComponent.Instance.SDK.SendQueuedEvents();
	}

	private void crashlyticsCrashCmd(string args)
	{
		Crashlytics.Crash();
	}

	private void deeplinkCmd(string args)
	{
		// The argument string is passed to the deeplink handler with false as the second argument.
		Deeplink.Instance.execute(args, false);
	}

	private void addStarsCmd(string args)
	{
		// Gives X stars, mission by mission from mission 0, filling star slots 0 to 2 and skipping
		// stars already held. Example: X = 5 and mission 0 holding star 0 fills stars 1 and 2
		// there, then all three of mission 1.
		int i = ConsoleManager.getIntFromArgs(args);
		int missionIndex = 0;
		while(i > 0)
		{
			for (int star = 0; star < 3 && i > 0; star++)
			{
				if (!GameData.Instance.isMissionStarObtained(missionIndex, star))
				{
					GameData.Instance.setMissionStar(missionIndex, star);
					--i;
				}
			}
			missionIndex++;
		}
		GameData.Instance.savePlayerData();
	}

	private void setStarsOnMissionCmd(string args)
	{
		// Expects two space-separated numbers: star count (capped at 3) and 1-based mission
		// number. The inner loop counts star slots, not newly set stars. Example: "2 4" targets
		// stars 0 and 1 on mission index 3, and slots already held still use up the count.
		string[] argParts = args.Split(' ');
		int numOfStars = Mathf.Min(ConsoleManager.getIntFromArgs(argParts[0]), 3);
		int missionNo = ConsoleManager.getIntFromArgs(argParts[1]) - 1;
		int missionIndex = 0;

		while ( numOfStars > 0)
		{
			if (missionNo == missionIndex)
			{
				for (int star = 0; star < 3 && numOfStars > 0; star++, numOfStars--)
				{
					if (!GameData.Instance.isMissionStarObtained(missionIndex, star))
					{
						GameData.Instance.setMissionStar(missionIndex, star);
					}
				}
			}
			missionIndex++;
		}
		GameData.Instance.savePlayerData();
	}

	private void addGhostCmd(string args)
	{
		if (GhostController.Instance)
		{
			// At least one ghost spawns. Example: "" or "0" gives 1, and "3" gives 3.
			int i = Mathf.Max(getIntFromArgs(args), 1);
			for (int cnt = 0; cnt < i; cnt++)
			{
				GhostController.Instance.spawnDebugGhost();
			}
		}
	}

	private void removeGhostCmd(string args)
	{
		// Runs only when GameData counts at least one ghost and a GhostController exists. This
		// command passes false, while removeGhosts passes true.
		if (GameData.Instance.numberOfGhosts > 0 && GhostController.Instance)
		{
			GhostController.Instance.withdrawDebugGhost(false);
		}
	}

	private void removeGhostsCmd(string args)
	{
		if (GameData.Instance.numberOfGhosts > 0 && GhostController.Instance)
		{
			GhostController.Instance.withdrawDebugGhost(true);
		}
	}

	private void killGhostCmd(string args)
	{
		if (GameData.Instance.numberOfGhosts > 0 && GhostController.Instance)
		{
			GhostController.Instance.killDebugGhost();
		}
	}

	private void cutscenesCmd(string args)
	{
		// No argument toggles cutscenes from their current state. A number above 0 enables them,
		// and 0 or text disables them.
		if (args.Length == 0)
		{
			GameData.Instance.enableCutscenes(!GameData.Instance.shouldShowCutscene());
		}
		else
		{
			GameData.Instance.enableCutscenes(ConsoleManager.getIntFromArgs(args) > 0);
		}
	}

	private void causeApplicationCrash(string args)
	{
		// Calls itself with one more character each time and has no base case, so only the
		// runtime's stack limit ends the recursion.
		if (string.IsNullOrEmpty(args))
		{
			causeApplicationCrash("x");
		}
		else
		{
			causeApplicationCrash(args + "x");
		}
	}

	private void setLowResolution()
	{
		QualityManager.SetLowResolution(true);
	}

	private void disableObjectsByName(string targetName)
	{
		// GameObject.Find matches the first active object with this name. Inactive objects can't
		// be found, so disable followed by enable with the same name does not bring the object
		// back.
		GameObject obj = GameObject.Find(targetName);
		if (obj)
		{
			obj.SetActive(false);
		}
	}

	private void enableObjectsByName(string targetName)
	{
		GameObject obj = GameObject.Find(targetName);
		if (obj)
		{
			obj.SetActive(true);
		}
	}

	private void swimDebug()
	{
		// Each call adds another debug GUI component to the main camera object.
		CameraMain.main.gameObject.AddComponent<SWIMDebugOnGUI>();
	}

	private void unlockAchievementCmd(string args)
	{
		switch (args)
		{
			case "rookie":
				SocialManager.Instance.UnlockAchievement("ACHIEVEMENT_ROOKIE_ID");
				break;
			case "learner":
				SocialManager.Instance.UnlockAchievement("ACHIEVEMENT_LEARNER_ID");
				break;
			case "soldier":
				SocialManager.Instance.UnlockAchievement("ACHIEVEMENT_SOLDIER_ID");
				break;
			case "veteran":
				SocialManager.Instance.UnlockAchievement("ACHIEVEMENT_VETERAN_ID");
				break;
			case "champion":
				SocialManager.Instance.UnlockAchievement("ACHIEVEMENT_CHAMPION_ID");
				break;
			default:
				Debug.LogWarning("There is no this type of achievement", null);
				break;
		}
	}

	private void adsDebug(string args)
	{
		// Each call creates a new AdsDebug object.
		GameObject adsDebug = new GameObject("AdsDebug");
		adsDebug.AddComponent<AdsDebugGUI>();
	}

	private void showRewardVideo(string args)
	{
		// With no ad manager, this call only creates a minimal one. The video shows on the next
		// call.
		if (AdvertisementManager.Instance == null)
		{
			AdsDebugGUI.CreateMinimalAdsManager();
		}
		else
		{
			AdvertisementManager.Instance.ShowRewardedVideo((bool success) =>
			{
				return;
			});
		}
	}

	private void showInterstitialVideo(string args)
	{
		// With no ad manager, this call only creates a minimal one. The ad shows on the next call.
		if (AdvertisementManager.Instance == null)
		{
			AdsDebugGUI.CreateMinimalAdsManager();
		}
		else
		{
			AdvertisementManager.Instance.ShowInterstitial((bool success) =>
			{
				return;
			});
		}
	}

	private void setRealAds(string args)
	{
		// Changes a static used for all later ad requests.
		AdvertisementManager.TestDeviceId = "REAL";
	}

	private void FakeBuyCmd()
	{
		string skuId = "com.fennoren.modernpioneer.wel_off_3";
		// Looks up a fixed product id in the shop and starts a purchase for it.
		Product prod = ShopManager.Instance.GetProduct(skuId);
		ShopManager.Instance.InitiatePurchaseOnShopManager(prod);
	}

	private void FakeRestorCmd()
	{
		List<string> skusToRestore = new List<string>()
		{
			"com.fennoren.modernpioneer.ext_off_2",
			"com.fennoren.modernpioneer.ext_off_3",
			"com.fennoren.modernpioneer.ext_off_4",
			"com.fennoren.modernpioneer.ext_off_5"
		};

		// Shows the fade overlay when a FadeManager exists, then starts a restore-style purchase
		// for each of four product ids.
		if (FadeManager.Instance)
		{
			FadeManager.Instance.Fade.SetActive(true);
		}

		for (int i = 0; i < skusToRestore.Count; i++)
		{
			// Both flags are set again before every purchase call.
			ShopManager.Instance.IsFakePurchase = true;
			ShopManager.Instance.IsRestore = true;
			ShopManager.Instance.InitiatePurchaseOnShopManager(ShopManager.Instance.GetProduct(skusToRestore[i]));
		}
	}

	public void ConsumeFakeRestore(PurchaseEventArgs fakeArgs)
	{
		// Ignores the purchase arguments and turns on a new offer for restore.
		GameData.Instance.TurnOnNewOfferForRestore();
	}

	public void RepeatAutoRestoreCmd()
	{
		Utils.repeatAutoRestore();
	}

	private void ShowWelcOfferCmd()
	{
		// Only activates the popup's main object. No offer is set first.
		GameObject popup = FindObjectOfType<MenuStateManager>().ShopOfferPopup.MainObject;
		if (popup != null)
		{
			popup.SetActive(true);
		}
	}

	private void openBaseBuilding()
	{
		TransitionManager.Instance.transitionTo("BaseBuilding");
	}

	private void setTimeScale(string args)
	{
		// Non-numeric input gives 0, and a time scale of 0 freezes scaled time. Example: "0.5"
		// runs at half speed.
		float i = getFloatFromArgs(args);
		Time.timeScale = i;
	}

	private void setFPS(string args)
	{
		// Non-numeric input sets a target of 0.
		int i = getIntFromArgs(args);
		Application.targetFrameRate = i;
	}

	private void delayedNativePopup1()
	{
		// Invoke finds the method by its string name after 3 seconds, so renaming nativePopup1
		// breaks this call.
		Invoke("nativePopup1", 3);
	}

	private void delayedNativePopup2()
	{
		Invoke("nativePopup2", 3);
	}

	// OK with Test Text
	private void nativePopup1()
	{
		// Shows a native popup with an Ok action and a dismiss listener, both empty.
		MNPopup popup = new MNPopup("Test Title", "Lorem ipsum test message");
		popup.AddAction("Ok", () =>
		{

		});
		popup.AddDismissListener(() =>
		{

		});
		popup.Show();
	}

	// Yes, No
	private void nativePopup2()
	{
		// Same as nativePopup1, but with empty Yes and No actions.
		MNPopup popup = new MNPopup("Test Title", "Lorem ipsum test message");
		popup.AddAction("Yes", () =>
		{

		});
		popup.AddAction("No", () =>
		{

		});
		popup.AddDismissListener(() =>
		{

		});
		popup.Show();
	}

	private void swrvePopupsCmd(string args)
	{
		// TryParse writes 0 when parsing fails, so an empty or non-numeric argument disables
		// popups. Any number other than 0 enables them.
		int action = 1;
		int.TryParse(args, out action);
		GameData.Instance.swrvePopupsDisabled = action == 0;
		GameData.Instance.savePlayerData();
	}

	public void setActiveWeapon(string args)
	{
		// C# casts any int to an enum, so numbers outside WeaponIds pass through unchanged and are
		// saved.
		int weaponIndex = getIntFromArgs(args);
		GameData.Instance.setActiveWeapon((WeaponIds) weaponIndex);
		GameData.Instance.savePlayerData();
	}

	private void dirCmd(string args)
	{
		// The argument is added straight onto dataPath with no separator, so it should start with
		// "/". Example: "/Raw" lists dataPath + "/Raw".
		string path = Application.dataPath + args;

		string[] files = System.IO.Directory.GetFiles(path);

		foreach (string name in files)
		{
		}
	}

	private void hordeCmd(string args)
	{
		// Clears the horde session, then loads the Game scene.
		GameData.Instance.setHordeSession(null);
		TransitionManager.Instance.transitionTo("Game");
	}

	private void tEndMsgCmd(string args)
	{
		// Adds one end message per current event. X > 0 sets bp to X - 1, for example "3" gives 2.
		// Otherwise bp is a random 0 to 18. sv is a random 60 to 179, and each message copies the
		// event's tournament id and type, with the level raised by one.
		int i = getIntFromArgs(args);
		List<LiveEvent> events = LiveEventsController.Instance.getEvents(true);
		for(int j = 0; j < events.Count; j++)
		{
			SWIMManager.TournamentEndMessage msg = new SWIMManager.TournamentEndMessage();
			msg.bp = i > 0 ? (i - 1) : UnityEngine.Random.Range(0, 19);
			msg.sv = UnityEngine.Random.Range(60, 180);
			msg.tid = events[j].tournamentId;
			msg.tcfg = new SWIMManager.TournamentCustomConfig();
			msg.tcfg.eventLevel = events[j].eventLevel + 1;
			msg.tcfg.eventType = events[j].eventType;
			msg.lid = 0;
			GameData.Instance.AddTournamentEndMessage(msg);
		}
		// Rebuilds the event panel tiles, when the panel is in the scene, so the new messages
		// show.
		LiveEventsPanelHandler leph = FindObjectOfType<LiveEventsPanelHandler>();
		if(leph)
		{
			leph.DestroyTiles();
			leph.ReGenerate();
		}
	}

	private void tSetLeagueCmd(string args)
	{
		// Clamps X to 1 to 5, then makes it 0-based. Example: "7" gives 4, and "" parses to 0,
		// clamps to 1 and gives 0. The same index goes to every current event.
		int i = Mathf.Clamp(getIntFromArgs(args), 1, 5) - 1;
		List<LiveEvent> events = LiveEventsController.Instance.getEvents(true);
		for (int j = 0; j < events.Count; j++)
		{
			GameData.Instance.setTournamentLeagueIndex(events[j].eventType, events[j].eventLevel, i);
		}
		LiveEventsPanelHandler leph = FindObjectOfType<LiveEventsPanelHandler>();
		if (leph)
		{
			leph.DestroyTiles();
			leph.ReGenerate();
		}
	}

	private void getAchievementOffersData()
	{
		// Gathers the current offer and the seen-popup, seen-offer and to-show lists into one
		// text, one section per list with ids separated by spaces.
		StringBuilder sb = new StringBuilder();
		List<string> offerPopupsSeen = GameData.Instance.GetSeenOfferPopups();
		List<string> offersSeen = GameData.Instance.GetSeenSpecialOfferIds();
		List<string> offersToShow = GameData.Instance.AchievementOffersToShow;
		string currentOffer = GameData.Instance.CurrentlyDisplayedAchievementOffer;

		sb.AppendLine("<=== Offer summary ===>");
		sb.AppendLine(currentOffer);

		sb.AppendLine("<=== offerPopupsSeen ===>");
		for (int i = 0; i < offerPopupsSeen.Count; i++)
		{
			sb.Append(offerPopupsSeen[i] + " ");
		}
		sb.AppendLine();

		sb.AppendLine("<=== offersSeen ===>");
		for (int i = 0; i < offersSeen.Count; i++)
		{
			sb.Append(offersSeen[i] + " ");
		}
		sb.AppendLine();

		sb.AppendLine("<=== offersToShow ===>");
		for (int i = 0; i < offersToShow.Count; i++)
		{
			sb.Append(offersToShow[i] + " ");
		}
	}

	private void registerAchievementOffer(string offerName)
	{
		// The name is passed as typed and saved at once.
		GameData.Instance.RegisterAchievementForOffer(offerName);
		GameData.Instance.savePlayerData();
	}

	private void registerAchievementOfferIndex(string offerIndex)
	{
		// The index must be 0 to 12. Entries 0 and 1 hold empty strings, and 2 to 12 hold offer
		// names. Example: "4" registers AchievementOfferChapter9.
		int index = getIntFromArgs(offerIndex);
		string[] offerNames = new string[] {
			string.Empty,
			string.Empty,
			"AchievementOfferChapter3",
			"AchievementOfferChapter6",
			"AchievementOfferChapter9",
			"AchievementOfferChapter12",
			"AchievementOfferEventTop3",
			"AchievementOfferEventRank2",
			"AchievementOfferEventRank3",
			"AchievementOfferEventRank4",
			"AchievementOfferEventRank5",
			"AchievementOfferEventRank6",
			"AchievementOfferEventRank7"};

		GameData.Instance.RegisterAchievementForOffer(offerNames[index]);
		GameData.Instance.savePlayerData();
	}

	private static ConsoleManager _instance = null;
	/// <summary>
	/// Written by turnOffCamera and read by turnOnCamera, so a camera hidden by one command can be
	/// shown by the other.
	/// </summary>
	private Camera cameraToTurnedOn;

	public bool godMode;
	public bool cooldownCheat;
	public bool reloadCheat;
	public bool godModeRobo = true;
	/// <summary>
	/// -1 until the dmg command stores a number.
	/// </summary>
	public int playerWeaponDamage = -1;
	public PurchaseEventArgs FakeArgs;

	private MeshRenderer[] objectsOnTheScreen;
	private SkinnedMeshRenderer[] skinnedObjectsOnTheScreen;
	/// <summary>
	/// Kept between turnOffAnimations and turnOnAnimations so both act on the same components.
	/// </summary>
	private Animation[] animationsOfAllObjects;
}
