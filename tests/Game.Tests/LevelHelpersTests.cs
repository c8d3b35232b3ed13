using UnityEngine;
using Xunit;
using static Game.Tests.Inspector;

namespace Game.Tests
{
	// Level helpers that act on the level's player.
	public class LevelHelpersTests
	{
		public LevelHelpersTests() { FrameLoop.Reset(); }

		static GameObject StartLevelWithPlayer()
		{
			var player = new GameObject("Player", typeof(BoxCollider));
			var level = Add<LevelController>("Level", "player", player);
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
			FrameLoop.Step();
			player.transform.position = new Vector3(4, 0, -2);
			FrameLoop.Step();
			Assert.Equal(new Vector3(4, 3, -2), marker.transform.position);
		}
	}
}
