using System.Collections.Generic;
using UnityEngine;
using Xunit;
using static Game.Tests.Inspector;

namespace Game.Tests
{
	public class EffectComponentsTests
	{
		public EffectComponentsTests() { FrameLoop.Reset(); }

		[Fact]
		public void ScalingEffectsGrowAndRestoreTheScale()
		{
			var bySpeed = Add<LinearScalingHandler>("speed", "startScale", Vector3.one, "scalingSpeed", 3f);
			var byTime = Add<LinearScalingHandler>("time", "UseScalingTimeInsteadOfSpeed", true, "startScale", Vector3.one, "endScale", 2f * Vector3.one, "scalingTime", 0.5f);
			var effect = Add<ScaleableEffect>("effect");
			effect.transform.localScale = 2f * Vector3.one;
			FrameLoop.Run(60);
			Assert.InRange(bySpeed.transform.localScale.x, 3.9f, 4.01f);
			Assert.Equal(2f * Vector3.one, byTime.transform.localScale);
			effect.setScale(3f);
			Assert.Equal(6f * Vector3.one, effect.transform.localScale);
			effect.gameObject.SetActive(false);
			Assert.Equal(2f * Vector3.one, effect.transform.localScale);
		}

		[Fact]
		public void SwarmEnemyGrowsWithItsSkullAndDropsBothWhenDisabled()
		{
			var swarm = Add<SwarmEnemyHandler>("enemy");
			FrameLoop.Step();
			Assert.Equal(1.2f * Vector3.one, swarm.transform.localScale);
			Assert.Equal(1, swarm.transform.childCount);
			swarm.gameObject.SetActive(false);
			FrameLoop.Step();
			Assert.Equal(Vector3.one, swarm.transform.localScale);
			Assert.Equal(0, swarm.transform.childCount);
			Assert.True(swarm == null);
		}

		[Fact]
		public void MotionEffectsMoveAndTurnTheirObject()
		{
			var keep = Add<KeepVerticalPosition>("keep", "TargetYPosition", 5f);
			keep.transform.position = new Vector3(1f, 0f, 2f);
			var pingPong = Add<RotateObjectPingPong>("pingpong", "frequency", 30f);
			var sway = Add<RotateAroundObject>("sway", "maxTranslation", 2f, "translationSpeed", 1f);
			var target = new GameObject("target").transform;
			var follow = Add<FollowObjectPosition>("follow", "TargetTransform", target);
			var fall = Add<CheckObjectYPositionAndReset>("fall", "YPositionToResetBelow", -10f, "PositionToResetTo", Vector3.up);
			fall.transform.localPosition = new Vector3(3f, -11f, 0f);
			FrameLoop.Run(30);
			target.position = new Vector3(3f, 4f, 5f);
			FrameLoop.Step();
			Assert.Equal(new Vector3(1f, 5f, 2f), keep.transform.position);
			Assert.Equal(Mathf.Sin(Time.time) * 30f, pingPong.transform.eulerAngles.y, 2);
			Assert.Equal(2f * Mathf.Sin(Time.time), sway.transform.position.x, 4);
			Assert.Equal(target.position, follow.transform.position);
			Assert.Equal(Vector3.up, fall.transform.localPosition);
		}

		[Fact]
		public void LinkedObjectsFollowTheActiveState()
		{
			GameObject a = new GameObject("a"), b = new GameObject("b"), c = new GameObject("c");
			a.SetActive(false);
			var link = Add<LinkActiveState>("link", "linkedObjects", new[] { a });
			var enableDisable = Add<EnableDisableOtherObjects>("enableDisable", "ObjectsToEnable", new[] { a }, "ObjectsToDisable", new[] { b });
			var showHide = Add<OnEnableOnDisableShowHideGameObjects>("showHide", "AffectedGameobjects", new List<GameObject> { c });
			var background = Add<LiveEventsBackgroundHandler>("background", "NoLeaderboardsCameraObject", c);
			FrameLoop.Step();
			Assert.True(a.activeSelf);
			Assert.False(c.activeSelf);
			showHide.gameObject.SetActive(false);
			showHide.gameObject.SetActive(true);
			Assert.True(c.activeSelf);
			enableDisable.enabled = false;
			Assert.False(b.activeSelf);
			link.gameObject.SetActive(false);
			Assert.False(a.activeSelf);
		}

		[Fact]
		public void WaitAndDestroyRemovesOrHidesItsObjectAfterRealTime()
		{
			var destroyed = Add<WaitAndDestroy>("destroyed", "WaitTime", 0.5f);
			var hidden = Add<WaitAndDestroy>("hidden", "WaitTime", 0.5f, "DisableInsteadOfDestroy", true);
			Time.timeScale = 0f;
			FrameLoop.Run(20);
			Assert.True(destroyed.gameObject != null);
			FrameLoop.Run(20);
			Assert.True(destroyed.gameObject == null);
			Assert.True(hidden != null);
			Assert.False(hidden.gameObject.activeSelf);
		}
	}
}
