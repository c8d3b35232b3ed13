/*
 * Tests of the menu and in-game tutorials. Each test builds by hand the objects a tutorial
 * component needs and fills its fields through Inspector's Add and Set with name and value pairs.
 * It then steps FrameLoop and presses buttons by invoking their onClick. Overlay and GearTutorial
 * build the menu side, and FirstMission builds the Game scene for the first or next mission. Tests
 * that check a saved flag reset FrameLoop and add a fresh GameData, so the flag has to come back
 * from storage rather than from memory.
 */
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Game.Tests.Inspector;

// The tutorials: the menu flows that highlight a button and advance on its press.
public class TutorialJobsTests : System.IDisposable
{
	public void Dispose()
	{
		FrameLoop.Reset();
		PlayerPrefs.DeleteAll();
		PlayerPrefs.Save();
	}

	/// <summary>The menu's tutorial overlay: the fade, the hint with its typewriter, the hand.</summary>
	internal static TutorialManager Overlay()
	{
		// The typewriter, with its own Text, is parented under the hint, so both sit in the one
		// hierarchy that TutorialHint points at.
		var hint = new GameObject("hint", typeof(RectTransform), typeof(Image));
		Add<Typewriter>("typewriter", "targetText", new GameObject("text").AddComponent<Text>()).transform.SetParent(hint.transform);
		// The hand takes a UI camera, its own camera, a root and a model; handRoot's position is
		// what a later test reads to see where the hand points.
		var hand = Add<TutorialHandHandler>("hand", "uiCamera", new GameObject("ui").AddComponent<Camera>(), "handCam", new GameObject("handCam").AddComponent<Camera>(), "handRoot", new GameObject("handRoot"), "handModel", new GameObject("model"));
		// The manager is wired to that hand, a fade Image and the hint Image; tests reach it later
		// through BackgroundFade or TutorialManager.Instance.
		return Add<TutorialManager>("TutorialManager", "TutorialHandHandler", hand, "BackgroundFade", new GameObject("fade").AddComponent<Image>(), "TutorialHint", hint.GetComponent<Image>());
	}

	[Fact]
	public void ChestTutorialHighlightsContinueAndEndsTheFadeOnItsPress()
	{
		FrameLoop.Reset();
		TutorialManager overlay = Overlay();
		var cont = new GameObject("continue", typeof(RectTransform), typeof(Button));
		// One step after the chest tutorial is added, the fade is on and the continue button
		// carries a Canvas with overrideSorting set, which is how every highlight in these tests
		// is checked.
		Add<TutorialChestOpening>("TutorialChestOpening", "ContinueButton", cont);
		FrameLoop.Step();
		Assert.True(overlay.BackgroundFade.gameObject.activeSelf);
		Assert.True(cont.GetComponent<Canvas>().overrideSorting);

		// Pressing continue ends the flow; the fade is off straight after the click, with no frame
		// step between.
		cont.GetComponent<Button>().onClick.Invoke();
		Assert.False(overlay.BackgroundFade.gameObject.activeSelf);
	}

	[Fact]
	public void AbilityTutorialResumedAtItsPlanetSavesItsFlagOnPlaySoTheMenuMovesOn()
	{
		GameData gameData = MenuJobsTests.Loading(false);
		TutorialManager overlay = Overlay();
		Skill skill = ScriptableObject.CreateInstance<Skill>();
		skill.Id = "HEALTH_PACK";
		gameData.increaseSkillLevel(skill.Id); // upgraded before the player left the flow
		// The chapter map is built inactive. The planet is the second entry of planetsUIHandlers,
		// after a null, and is the one the flow must highlight.
		var map = new GameObject("ChapterMap");
		map.SetActive(false);
		var planet = new GameObject("Planet2").AddComponent<PlanetUIHandler>();
		planet.transform.SetParent(map.transform);
		planet.PlanetSelectButton = new GameObject("select", typeof(RectTransform)).AddComponent<Button>();
		var chapter = Set(map.AddComponent<ChapterMapUIHandler>(), "planetsUIHandlers", new System.Collections.Generic.List<PlanetUIHandler> { null, planet });
		var play = new GameObject("play", typeof(RectTransform), typeof(Button));
		var closeMission = new GameObject("closeMission");
		Add<TutorialAbilityUpgrade>("TutorialAbilityUpgrade", "UpgradedSkill", skill, "ChapterMap", chapter, "GalaxyMapScroll", new GameObject("galaxy").AddComponent<ScrollRect>(), "PlayButton", play, "CloseMissionPopupButton", closeMission);
		// Because the skill is already upgraded, the flow resumes at the planet: after one step
		// the planet is highlighted and the close-mission button is hidden.
		FrameLoop.Step();
		Assert.True(planet.GetComponent<Canvas>().overrideSorting);
		Assert.False(closeMission.activeSelf);

		// Selecting the planet moves the highlight to Play while the flag stays unsaved.
		planet.PlanetSelectButton.onClick.Invoke();
		FrameLoop.Step();
		// Unity's overloaded == is used rather than Assert.Null, because a destroyed Canvas
		// compares equal to null only through that operator.
		Assert.True(planet.GetComponent<Canvas>() == null);
		Assert.NotNull(play.GetComponent<Canvas>());
		Assert.False(gameData.tutorialAbilityUpgradeCompleted);

		// Only pressing Play completes the flow. Reading the flag from a new GameData after the
		// reset proves it was saved.
		play.GetComponent<Button>().onClick.Invoke();
		FrameLoop.Step();
		FrameLoop.Reset(); // the next start reads the saved profile
		gameData = Play.Scenes.Add<GameData>();
		FrameLoop.Step();
		Assert.True(gameData.tutorialAbilityUpgradeCompleted);
		// Finishing the ability flow must leave the gear flow's flag untouched.
		Assert.False(gameData.tutorialGearUpgradeCompleted);
	}

	/// <summary>The menu with the gear tutorial for the card, which the player holds at the level: the gear panel, the buttons it leads through, the galaxy map's planets.</summary>
	static TutorialGearUpgrade GearTutorial(Skill skill, int level)
	{
		GameData gameData = SkillJobsTests.StartGame(skill);
		// The gear flag is cleared so the tutorial runs whatever profile StartGame gave.
		gameData.tutorialGearUpgradeCompleted = false;
		// level counts upgrades already done: 0 for a fresh start, 1 to resume after the first
		// upgrade.
		for (int i = 0; i < level; i++)
			gameData.increaseSkillLevel(skill.Id);
		// Four tokens are given. After set-up the level-0 test sees 1 left and the level-1 test
		// still sees all 4, so tokens go only while the card is not yet upgraded.
		gameData.addTokens(skill.Id, 4);
		// The camera carries the MainCamera tag, the tag Camera.main looks for.
		new GameObject("Main Camera", typeof(Camera), typeof(CameraMain)) { tag = "MainCamera" };
		Overlay().TutorialHint.gameObject.AddComponent<CanvasGroup>();
		EquipmentPanelHandler gear = SkillJobsTests.Panel<EquipmentPanelHandler>(false, skill);
		gear.GetSkillButton(skill).AddComponent<Button>(); // the card button of the prefab
		var planets = new System.Collections.Generic.List<PlanetUIHandler>();
		// Three planets, each with its own select button, fill the chapter map's list; the flow
		// later highlights the handler from GetPlanetHandler(3).
		for (int i = 0; i < 3; i++)
			planets.Add(Set(new GameObject("Planet" + i).AddComponent<PlanetUIHandler>(), "PlanetSelectButton", new GameObject("select", typeof(RectTransform)).AddComponent<Button>()));
		var map = new GameObject("ChapterMap");
		map.SetActive(false);
		GameObject Button(string name) => new GameObject(name, typeof(RectTransform), typeof(Button));
		GameObject section = Button("gear");
		// The gear section button is moved off the origin, so the hand pointing at it ends away
		// from Vector3.zero, which the gear test checks.
		section.transform.position = new Vector3(100, 50, 0);
		var tutorial = Add<TutorialGearUpgrade>("TutorialGearUpgrade", "UpgradedSkill", skill, "GearSectionButton", section, "GearPanelHandler", gear, "GearUpgradeButton", Button("upgrade"), "UpgradeConfirmButton", Button("confirm"),
			"ClosePopupButton", Button("close"), "PopupBgButton", Button("bg"), "PlaySectionButton", Button("playSection"), "ChapterMap", Set(map.AddComponent<ChapterMapUIHandler>(), "planetsUIHandlers", planets),
			"CloseMissionPopupButton", new GameObject("closeMission"), "GalaxyMapScroll", new GameObject("galaxy").AddComponent<ScrollRect>(), "PlayButton", Button("play"));
		// Thirty frames let the tutorial run its start-up before the caller inspects it.
		FrameLoop.Run(30);
		return tutorial;
	}

	[Fact]
	public void GearTutorialLeadsThroughTheFirstUpgradeToPlayAndSavesItsFlag()
	{
		Skill skill = SkillJobsTests.Card("HEALTH_PACK", 3);
		TutorialGearUpgrade t = GearTutorial(skill, 0);
		GameData gameData = GameData.Instance;
		// Set-up at level 0 leaves 1 of the 4 tokens given, 3 fewer.
		Assert.Equal(1, gameData.getTokenCount(skill.Id));
		Assert.NotEqual(Vector3.zero, TutorialManager.Instance.TutorialHandHandler.handRoot.transform.position);

		GameObject skillButton = t.GearPanelHandler.GetSkillButton(skill);
		PlanetUIHandler planet = t.ChapterMap.GetPlanetHandler(3);
		// The arrays pair by index: step i highlights highlighted[i] and advances when pressed[i]
		// is clicked. They differ where the highlight is a container, such as the upgrade popup
		// whose confirm button is pressed, or the planet whose select button is.
		GameObject[] highlighted = { t.GearSectionButton, skillButton, t.GearUpgradeButton, t.GearPanelHandler.SkillUpgradePopup.gameObject, t.ClosePopupButton, t.PlaySectionButton, planet.gameObject, t.PlayButton };
		GameObject[] pressed = { t.GearSectionButton, skillButton, t.GearUpgradeButton, t.UpgradeConfirmButton, t.ClosePopupButton, t.PlaySectionButton, planet.PlanetSelectButton.gameObject, t.PlayButton };
		for (int i = 0; i < pressed.Length; i++)
		{
			// The flag must still be unset at every step, so only the last press, Play, may
			// complete the flow.
			Assert.True(highlighted[i].GetComponent<Canvas>().overrideSorting);
			Assert.False(gameData.tutorialGearUpgradeCompleted);
			// GetComponentInChildren also searches the object itself, so it finds both Buttons
			// added directly and the card button added to the prefab.
			pressed[i].GetComponentInChildren<Button>().onClick.Invoke();
			FrameLoop.Run(30);
		}
		FrameLoop.Reset(); // the next start reads the saved profile
		gameData = Play.Scenes.Add<GameData>();
		FrameLoop.Step();
		Assert.True(gameData.tutorialGearUpgradeCompleted);
	}

	[Fact]
	public void GearTutorialPaysForTheFirstUpgradeIfNeededAndResumesAtThePlanetOnceTheCardIsUpgraded()
	{
		Skill skill = SkillJobsTests.Card("HEALTH_PACK", 3);
		GearTutorial(skill, 0); // a new profile holds no coins
		// After set-up from a profile with no coins, the coin count equals the level-0 price from
		// the card's rarity specs, so the flow supplies exactly what the first upgrade costs.
		Assert.Equal(ListConfig<RaritySpecs, RarityIds>.getSpecs(skill.UpgradePrices).getPriceAtLevel(0), GameData.Instance.getCoins());

		// Built again at level 1, the card counts as upgraded. No tokens are spent, the gear
		// section never gets a Canvas, and the flow starts at planet 3 with the close-mission
		// button hidden.
		TutorialGearUpgrade t = GearTutorial(skill, 1);
		Assert.Equal(4, GameData.Instance.getTokenCount(skill.Id));
		Assert.Null(t.GearSectionButton.GetComponent<Canvas>());
		Assert.True(t.ChapterMap.GetPlanetHandler(3).GetComponent<Canvas>().overrideSorting);
		Assert.False(t.CloseMissionPopupButton.activeSelf);
	}

	[Fact]
	public void TheTipTextBoxStartsHiddenLeftOfTheScreenAndDismissingSlidesItBackThere()
	{
		FrameLoop.Reset();
		var box = new GameObject("box", typeof(RectTransform));
		var rect = (RectTransform)box.transform;
		// The box's width sets its hidden position: the box parks its full width left, at x =
		// -300.
		rect.sizeDelta = new Vector2(300, 100);
		var confirm = new GameObject("confirm").AddComponent<Button>();
		var handler = Add<TextBoxHandler>("TextBox", "textBoxObj", box, "confirmButton", confirm, "textBoxText", new GameObject("text").AddComponent<Text>());
		FrameLoop.Step();
		// After one step, the box and its confirm button are off and the box sits at -300.
		Assert.False(box.activeSelf || confirm.gameObject.activeSelf);
		Assert.Equal(-300f, rect.anchoredPosition.x);

		box.SetActive(true); // a tip shown
		// Moving the box to 0 as if shown means the final check proves that dismissing slid it
		// back.
		rect.anchoredPosition = Vector2.zero;
		handler.dismissText();
		FrameLoop.Run(30);
		Assert.Equal(-300f, rect.anchoredPosition.x);
	}

	/// <summary>The first mission's Game scene (or, past it, the next one's with the medkit in the last slot): its objectives (one to stay in, the elite's, the evacuation's),
	/// the grenade and the turret slots, the HUD and the tutorial.</summary>
	static InGameTutorial FirstMission(bool pastIt = false)
	{
		MissionJobsTests.StartGame(0);
		GameData gameData = GameData.Instance;
		// pastIt chooses the run. false plays the first-gameplay tutorial. true marks that one
		// done, leaves the medkit tutorial to run and puts HEALTH_PACK in slot 2.
		gameData.tutorialFirstGameplayCompleted = pastIt;
		gameData.tutorialMedkitGameplayCompleted = false;
		gameData.setActiveSkill(0, EquipmentIds.GRENADE);
		gameData.setActiveSkill(1, EquipmentIds.TURRET);
		gameData.setActiveSkill(2, pastIt ? EquipmentIds.HEALTH_PACK : EquipmentIds.NONE);
		// Every equipment entry loads this one JSON file, written into Resources.folder, whose
		// only component is PlayerSpawned.
		System.IO.File.WriteAllText(System.IO.Path.Combine(Resources.folder, "TutorialTestItem.json"), "{ \"m_Components\": [ { \"m_Script\": \"PlayerSpawned\" } ] }");
		PioneerSkills skills = gameData.getSkills();
		// The passive cooldown skill is registered in SkillsDictionary under its own Id so it can
		// be looked up there.
		skills.SkillsDictionary[skills.PassiveDecreaseItemsCooldown.Id] = skills.PassiveDecreaseItemsCooldown;
		Set(skills.PassiveIncreasedHealth, "upgrades", new System.Collections.Generic.List<SkillUpgrade> { new SkillUpgrade { UpgradeType = ScriptableObject.CreateInstance<SkillUpgradeType>(), Values = new[] { 100f } } });
		// A single melee spec means the player fights bare-handed, with no weapon to equip.
		Object.FindObjectOfType<WeaponConfig>().specs = new[] { new WeaponSpecs { isMeleeAttack = true } }; // the player's fists
		gameData.setSessionDataForLevel(0, ScriptableObject.CreateInstance<Mission>());
		EnemyJobsTests.Zombies();
		Add<LevelInfo>("LevelInfo");
		// All three slots share the grenade skill, cooldown 5 and the test item; only their ids
		// differ.
		Play.Scenes.Add<EquipmentConfig>().specs = new[] { new EquipmentSpecs { id = EquipmentIds.GRENADE, Skill = skills.Grenade, Cooldown = 5, resourcePath = "TutorialTestItem" },
			new EquipmentSpecs { id = EquipmentIds.TURRET, Skill = skills.Grenade, Cooldown = 5, resourcePath = "TutorialTestItem" },
			new EquipmentSpecs { id = EquipmentIds.HEALTH_PACK, Skill = skills.Grenade, Cooldown = 5, resourcePath = "TutorialTestItem" } };
		// The objectives are to kill 1, to kill the elite (a plain zombie with no pack) and to
		// kill 2.
		var elite = new KillEliteEnemySpecificData { EliteId = EnemyIds.ENEMY_ZOMBIE_PLAIN, packEnemies = new KillEliteEnemySpecificData.PackEnemy[0] };
		LevelController level = MissionJobsTests.Level(new[] { MissionJobsTests.Objective<KillXEnemies>(false, "enemiesToKill", 1), MissionJobsTests.Objective<KillEliteEnemy>(false, "killEliteEnemySpecificData", elite),
			MissionJobsTests.Objective<KillXEnemies>(false, "enemiesToKill", 2) }, (0, 1), (1, 2));
		Object.Destroy(Object.FindObjectOfType<InGameTutorial>().gameObject); // the scene's own makes way for this one's parts
		new GameObject("body", typeof(SkinnedMeshRenderer)).transform.SetParent(level.player.transform);
		new GameObject("VignetteEffect", typeof(Image));
		level.player.AddComponent<UnityStandardAssets.Characters.ThirdPerson.ThirdPersonCharacter>();
		Play.Scenes.Add<PlayerHealthHandler>(level.player); // the tutorial keeps the player's health above its minimum
		level.player.AddComponent<BoxCollider>();
		level.player.AddComponent<MeleeHandler>();
		CombatJobsTests.Ground(level.player);
		Text hint = new GameObject("hint").AddComponent<Text>();
		var portraits = Add<TalkingPortraits>("TalkingPortraits", "BottomFadeText", hint, "BottomStripe", new GameObject("bottom").AddComponent<CanvasGroup>(), "TopStripe", new GameObject("top").AddComponent<CanvasGroup>());
		var hand = Add<TutorialHandHandler>("hand", "uiCamera", new GameObject("ui").AddComponent<Camera>(), "handCam", new GameObject("handCam").AddComponent<Camera>(), "handRoot", new GameObject("handRoot"), "handModel", new GameObject("model"));
		var attack = new GameObject("AttackButton", typeof(RectTransform), typeof(Button), typeof(AttackButton));
		var tutorial = Add<InGameTutorial>("InGameTutorial", "joystick", new GameObject("joystick"), "joystickTutorialArrow", new GameObject("arrow"), "objectivesTracker", new GameObject("objectives").AddComponent<RectTransform>(),
			"talkingPortraits", portraits, "handIndicator", hand.gameObject, "attackButton", attack, "pauseButton", new GameObject("pause").AddComponent<DelayedButton>());
		// Two frames let the new tutorial start before the test drives it.
		FrameLoop.Run(2);
		return tutorial;
	}

	[Fact]
	public void MedkitTutorialStopsTheNextMissionWhenHealthRunsLowAndOnceTheMedkitIsUsedNoTutorialStartsAgain()
	{
		InGameTutorial tutorial = FirstMission(true);
		LevelController level = LevelController.Instance;
		var health = level.player.GetComponent<PlayerHealthHandler>();
		// A hit for a tenth of max health keeps the player well up, so 90 frames later time still
		// runs at scale 1.
		health.getHit(Vector3.zero, health.getMaxHealth() * 0.1f, DamageType.TYPE_DEFAULT, null);
		FrameLoop.Run(90);
		Assert.Equal(1f, Time.timeScale);

		// A hit for twice max health would kill, yet health ends at 0.25 of max.
		health.getHit(Vector3.zero, health.getMaxHealth() * 2, DamageType.TYPE_DEFAULT, null);
		Assert.Equal(0.25f, health.getHealthPercentage()); // the tutorial keeps the player alive
		FrameLoop.Run(90);
		// At low health the tutorial stops time at scale 0, shows the localized medkit hint and
		// shows both slot 2 and the hand.
		Assert.Equal(0f, Time.timeScale);
		Assert.Equal(Localizer.text("TUTORIAL_USE_MEDKIT"), tutorial.talkingPortraits.BottomFadeText.text);
		Assert.True(level.getSlot(2).gameObject.activeSelf && tutorial.handIndicator.activeSelf);

		// Using the slot-2 item restores time and saves the medkit flag.
		level.getSlot(2).activated();
		FrameLoop.Run(2);
		Assert.Equal(1f, Time.timeScale);
		Assert.True(GameData.Instance.tutorialMedkitGameplayCompleted);
		// With both the first-gameplay and medkit flags now set, a new InGameTutorial switches
		// itself off on its first step.
		var next = Add<InGameTutorial>("InGameTutorial", "joystick", new GameObject("joystick"), "joystickTutorialArrow", new GameObject("arrow"));
		FrameLoop.Step();
		Assert.False(next.gameObject.activeSelf);
	}
}
