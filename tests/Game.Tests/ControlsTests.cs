/*
 * Tests drive single game components on fresh GameObjects, calling their handlers directly and
 * advancing FrameLoop frame by frame. Inspector's Add and Get set or read serialized fields by
 * name, as the inspector would.
 */
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;
using static Game.Tests.Inspector;

namespace Game.Tests
{
	// The game's controls on the engine's UI and input: sliders, delayed buttons, drags, the connection state.
	public class ControlsTests
	{
		/// <summary>
		/// xUnit builds a new instance for each test, so every test starts with a reset frame loop
		/// and no saved prefs.
		/// </summary>
		public ControlsTests() { FrameLoop.Reset(); PlayerPrefs.DeleteAll(); }

		static GameData StartGameData()
		{
			GameData gameData = Add<GameData>("GameData", "_pioneerTrophies", ScriptableObject.CreateInstance<PioneerTrophies>(), "_pioneerSkills", ScriptableObject.CreateInstance<PioneerSkills>());
			FrameLoop.Step();
			return gameData;
		}

		static PointerEventData Pointer() { return new PointerEventData(EventSystem.current); }

		[Fact]
		public void DelayedButtonClicksOnceAfterItsDelay()
		{
			var button = new GameObject("play").AddComponent<DelayedButton>();
			int clicks = 0;
			button.onClick.AddListener(() => clicks++);
			FrameLoop.Step();
			// Two clicks within the delay still give one: none fires at once, and exactly one has
			// fired after six frames.
			button.OnPointerClick(Pointer());
			button.OnPointerClick(Pointer());
			Assert.Equal(0, clicks);
			FrameLoop.Run(6);
			Assert.Equal(1, clicks);
			// A button that is not interactable ignores the click even after the delay.
			button.interactable = false;
			button.OnPointerClick(Pointer());
			FrameLoop.Run(6);
			Assert.Equal(1, clicks);
		}

		[Fact]
		public void DragSenderPassesOneDragOnAfterTheTutorial()
		{
			GameData gameData = StartGameData();
			var target = new GameObject("browser").AddComponent<DragCounter>();
			var sender = Add<DragSender>("sender", "targetGameObject", target.gameObject);
			FrameLoop.Step();
			// While the tutorial flags are unset, the drag is held back from the target.
			sender.OnDrag(Pointer());
			Assert.Equal(0, target.drags);
			gameData.tutorialFirstGameplayCompleted = gameData.tutorialAbilityUpgradeCompleted = gameData.tutorialSecondGameplayCompleted = true;
			gameData.tutorialGearUpgradeCompleted = gameData.tutorialMedkitGameplayCompleted = gameData.tutorialDailyRewardsCompleted = true;
			// Once all six flags are set, only a gesture's first OnDrag reaches the target;
			// OnEndDrag lets the next gesture pass one more.
			sender.OnDrag(Pointer());
			sender.OnDrag(Pointer());
			Assert.Equal(1, target.drags);
			sender.OnEndDrag(Pointer());
			sender.OnDrag(Pointer());
			Assert.Equal(2, target.drags);
		}

		class DragCounter : MonoBehaviour { public int drags; void OnDrag(PointerEventData data) { drags++; } }

		[Fact]
		public void ConnectionStateFollowsTheNetworkAndPrivacyButtonOpensThePageOnline()
		{
			var connection = Add<InternetConnectionManager>("InternetConnectionManager");
			FrameLoop.Run(70);
			Assert.True(connection.isConnected());
			// Going unreachable and forcing a check flips the state within one frame; coming back
			// is checked after two.
			Application.internetReachability = NetworkReachability.NotReachable;
			connection.forceCheckConnection();
			FrameLoop.Step();
			Assert.False(connection.isConnected());
			Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
			connection.forceCheckConnection();
			FrameLoop.Run(2);
			Assert.True(connection.isConnected());

			var privacy = new GameObject("privacy").AddComponent<UnityEngine.Analytics.DataPrivacyButton>();
			Add<DataPrivacyUnityButton>("privacy link", "dataPrivacyButton", privacy).DataPrivacyUnityButtonClicked();
			Assert.Contains("privacy", Application.lastOpenedURL);
		}

		[Fact]
		public void TooLittleMemoryClosesTheGameThroughItsInspectorWiring()
		{
			SystemInfo.systemMemorySize = 1000;
			var check = Add<DeviceMemoryVerification>("memory");
			((UnityEngine.Events.UnityEvent)Get(check, "OnInsufficientMemory")).AddPersistentListener(check, "CloseApplication");
			FrameLoop.Step();
			PlayerPrefs.SetString("quit test", "saved");
			// 1000 of memory is below the required 2000, so the game quits, and the key set just
			// before is in the written PlayerPrefs file.
			check.CheckMemoryRequirementsForUserDevice(2000);
			Assert.True(Application.isQuitting);
			Assert.Contains("quit test", System.IO.File.ReadAllText(System.IO.Path.Combine(Application.persistentDataPath, "PlayerPrefs.json")));
		}
	}
}
