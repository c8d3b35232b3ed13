/*
 * Builds a level whose disabled LevelController holds a player with a box collider, then drives
 * each helper by trigger messages, FrameLoop steps or a console command and checks the scene
 * objects it changes. The constructor resets FrameLoop, so no test starts with frames from another
 * test.
 */
using UnityEngine;
using Xunit;
using static Game.Tests.Inspector;

namespace Game.Tests
{
	// Level helpers that act on the level's player: a trigger sign, a follow marker, the seasonal head decoration.
	public class LevelHelpersTests
	{
		public LevelHelpersTests() { FrameLoop.Reset(); }

		static GameObject StartLevelWithPlayer()
		{
			var player = new GameObject("Player", typeof(BoxCollider));
			var level = Add<LevelController>("Level", "player", player);
			// Disabled so FrameLoop steps run none of its updates while it still names the player.
			level.enabled = false;
			return player;
		}

		[Fact]
		public void ObjectShowsWhileThePlayerIsInTheTrigger()
		{
			GameObject player = StartLevelWithPlayer();
			var sign = new GameObject("Sign");
			sign.SetActive(false);
			var trigger = Add<ActivateObjectOnTrigger>("Trigger", "TargetObject", sign);
			var enemy = new GameObject("Enemy", typeof(BoxCollider));

			// The enemy's collider goes first and the sign stays hidden, so the trigger reacts to
			// the player's collider only.
			trigger.SendMessage("OnTriggerEnter", enemy.GetComponent<Collider>());
			Assert.False(sign.activeSelf);
			trigger.SendMessage("OnTriggerEnter", player.GetComponent<Collider>());
			Assert.True(sign.activeSelf);
			trigger.SendMessage("OnTriggerExit", player.GetComponent<Collider>());
			Assert.False(sign.activeSelf);
		}

		[Fact]
		public void MarkerFollowsThePlayerAtItsHeight()
		{
			GameObject player = StartLevelWithPlayer();
			var marker = Add<FollowPlayer>("Marker", "height", 3f);
			// The first step lets the marker start before the player moves. The second step places
			// it at the player's x and z with its height as y, so (4, 0, -2) gives (4, 3, -2).
			FrameLoop.Step();
			player.transform.position = new Vector3(4, 0, -2);
			FrameLoop.Step();
			Assert.Equal(new Vector3(4, 3, -2), marker.transform.position);
		}
		[Fact]
		public void DecoConsoleCommandPutsTheSeasonsDecorationOnTheHead()
		{
			var head = new GameObject("Head").transform;
			var hat = new GameObject("SantaHat", typeof(BoxCollider));
			var deco = new DecoHandler.Decoration { Type = DecoHandler.DecoType.DecoChristmas, HeadDecorationPrefab = hat, HeadPivotOffset = new Vector3(0, 0.5f, 0), HeadScaleMultiplier = 2f };
			Add<DecoHandler>("Pioneer", "HeadBone", head, "Decorations", new System.Collections.Generic.List<DecoHandler.Decoration> { deco });
			FrameLoop.Step();
			// A step alone adds nothing: the head stays empty until the console command names the
			// Christmas type.
			Assert.Equal(0, head.childCount);

			ConsoleCommandManager.CallConsoleCommand("deco " + (int)DecoHandler.DecoType.DecoChristmas);
			Assert.Equal(1, head.childCount);
			Transform worn = head.GetChild(0);
			// The worn copy takes the decoration's pivot offset and its scale multiplier,
			// Vector3.one times 2.
			Assert.Equal(new Vector3(0, 0.5f, 0), worn.localPosition);
			Assert.Equal(Vector3.one * 2f, worn.localScale);
			FrameLoop.Step();
			// One frame later the copy no longer has the BoxCollider its prefab carries.
			Assert.Null(worn.GetComponent<Collider>());
		}
	}
}
