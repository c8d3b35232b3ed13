/*
 * Checks small visual and behaviour components by adding each with its fields set by name. The
 * tests run the frame loop for a number of frames and compare transforms, colours and active
 * states with what the components should have made from the clock. Several tests set
 * Time.timeScale to 0 so that only components driven by unscaled time change.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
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
			// bySpeed starts at scale 1 and grows 3 per second, so the test expects about 4 after
			// the 60 frames. byTime reaches exactly its endScale of 2 within its 0.5 seconds and
			// stays there.
			var bySpeed = Add<LinearScalingHandler>("speed", "startScale", Vector3.one, "scalingSpeed", 3f);
			var byTime = Add<LinearScalingHandler>("time", "UseScalingTimeInsteadOfSpeed", true, "startScale", Vector3.one, "endScale", 2f * Vector3.one, "scalingTime", 0.5f);
			var effect = Add<ScaleableEffect>("effect");
			effect.transform.localScale = 2f * Vector3.one;
			FrameLoop.Run(60);
			Assert.InRange(bySpeed.transform.localScale.x, 3.9f, 4.01f);
			Assert.Equal(2f * Vector3.one, byTime.transform.localScale);
			// setScale multiplies the scale held at start: 2 × 3 gives 6. Disabling the object
			// puts the scale back to 2.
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
			// On start the enemy scales to 1.2 and gains one child. Disabling it restores scale 1,
			// removes the child and destroys the component, which Unity's == then reports as null.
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
			// keep holds y at its target of 5 and keeps x and z. pingPong's yaw is 30·sin(time).
			// sway's x is 2·sin(time). follow copies the target's position. fall, below −10, is
			// put back at Vector3.up.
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
			// Starting the link turns a on. After the first step c is inactive, and re-enabling
			// showHide's object shows it again.
			Assert.True(a.activeSelf);
			Assert.False(c.activeSelf);
			showHide.gameObject.SetActive(false);
			showHide.gameObject.SetActive(true);
			Assert.True(c.activeSelf);
			enableDisable.enabled = false;
			// b is inactive once enableDisable's component is disabled, and a follows link's
			// object when that is turned off.
			Assert.False(b.activeSelf);
			link.gameObject.SetActive(false);
			Assert.False(a.activeSelf);
		}

		[Fact]
		public void WaitAndDestroyRemovesOrHidesItsObjectAfterRealTime()
		{
			var destroyed = Add<WaitAndDestroy>("destroyed", "WaitTime", 0.5f);
			var hidden = Add<WaitAndDestroy>("hidden", "WaitTime", 0.5f, "DisableInsteadOfDestroy", true);
			// With time scale 0, only unscaled time moves. The 0.5-second wait has not run out
			// after 20 frames but has after 40. Then one object is gone, and the other keeps its
			// component but is inactive.
			Time.timeScale = 0f;
			FrameLoop.Run(20);
			Assert.True(destroyed.gameObject != null);
			FrameLoop.Run(20);
			Assert.True(destroyed.gameObject == null);
			Assert.True(hidden != null);
			Assert.False(hidden.gameObject.activeSelf);
		}

		[Fact]
		public void PlacementEffectsScatterWithinTheirRanges()
		{
			var container = new GameObject("collectibles").transform;
			var coin = Add<CollectibleSpawn>("coin", "minSpawnCount", 3, "maxSpawnCount", 5, "minDistance", 2f, "maxDistance", 4f);
			var offset = Add<RandomPositionRotationOffset>("rock", "PositionMaxOffset", new Vector3(1f, 0f, 1f), "ScaleMaxOffset", new Vector3(0.5f, 0.5f, 0.5f));
			FrameLoop.Step();
			coin.spawnCollectibles(container, new Vector3(10f, 0f, 0f));
			// The spawn count stays between the 3 and 5 limits, and every coin lands 2 to 4 units
			// from the given point.
			Assert.InRange(container.childCount, 3, 5);
			foreach (Transform spawned in container)
				Assert.InRange(Vector3.Distance(spawned.position, new Vector3(10f, 0f, 0f)), 2f, 4f);
			Vector3 p = offset.transform.localPosition, scale = offset.transform.localScale;
			// The y offset stays 0 because its maximum is 0. x and z stay within ±1 and are not
			// all zero. Scale stays within 1 ± 0.5.
			Assert.True(Mathf.Abs(p.x) <= 1f && p.y == 0f && Mathf.Abs(p.z) <= 1f && p != Vector3.zero);
			Assert.InRange(scale.x, 0.5f, 1.5f);
		}

		[Fact]
		public void ScreenFadesDarkenAndClearInRealTime()
		{
			var fadeInOut = Add<FadeInOut>("fade");
			var image = fadeInOut.gameObject.AddComponent<Image>();
			var panel = new GameObject("panel");
			panel.SetActive(false);
			var group = panel.AddComponent<CanvasGroup>();
			group.alpha = 0f;
			Set(panel.AddComponent<FadeOnEnable>(), "FadeTime", 0.5f, "DisableAfter", 1f);
			Time.timeScale = 0f;
			FrameLoop.Run(30);
			Assert.Equal(0f, image.color.a);
			int mid = 0, end = 0;
			// Fade(0.25) darkens past half alpha within 10 frames before the middle callback. Once
			// it has cleared, each callback has run once and alpha is back to 0.
			fadeInOut.Fade(0.25f, () => mid++, () => end++);
			FrameLoop.Run(10);
			Assert.True(image.color.a > 0.5f && mid == 0);
			FrameLoop.Run(30);
			Assert.Equal(new[] { 1, 1 }, new[] { mid, end });
			Assert.Equal(0f, image.color.a);
			panel.SetActive(true);
			// FadeOnEnable raises the group to alpha 1 over its 0.5 seconds. After DisableAfter it
			// turns the panel off with alpha 0 again.
			FrameLoop.Run(31);
			Assert.Equal(1f, group.alpha);
			FrameLoop.Run(70);
			Assert.False(panel.activeSelf);
			Assert.Equal(0f, group.alpha);
		}

		[Fact]
		public void PulsesFollowTheClock()
		{
			var pulse = Add<ScalePulse>("pulse", "amount", 1f, "alpha", 0.5f, "alphaSpeed", 2f);
			var image = pulse.gameObject.AddComponent<Image>();
			var laser = Add<LaserPulsation>("laser", "Speed", 10f, "Size", 0.3f);
			var line = laser.gameObject.AddComponent<LineRenderer>();
			line.widthMultiplier = 2f;
			FrameLoop.Run(20);
			float t = Time.time;
			// With amount 1, alpha 0.5 and alphaSpeed 2, the scale and alpha follow the sine of
			// Time.time as written. The laser's width is its starting 2 times (1 + 0.3·sin(10·(t +
			// cos t))).
			Assert.Equal(1f + Mathf.Sin(t * 5f) / (2f * Mathf.PI), pulse.transform.localScale.x, 4);
			Assert.Equal(1f - Mathf.Abs(Mathf.Sin(t * 2f) * 0.5f), image.color.a, 4);
			Assert.Equal(2f * (1f + Mathf.Sin((t + Mathf.Cos(t)) * 10f) * 0.3f), line.widthMultiplier, 4);
		}

		[Fact]
		public void BillboardTurnsToTheCameraAndIdleAnimationChangesByChance()
		{
			var camera = new GameObject("camera").AddComponent<Camera>();
			camera.transform.rotation = Quaternion.Euler(30f, 45f, 0f);
			var billboard = Add<Billboarder>("billboard", "CameraToUse", camera);
			var always = Add<RandomIdleAnimation>("always", "changePercent", 1f);
			var never = Add<RandomIdleAnimation>("never", "changePercent", 0f);
			Animator alwaysAnimator = always.gameObject.AddComponent<Animator>(), neverAnimator = never.gameObject.AddComponent<Animator>();
			FrameLoop.Step();
			// The billboard takes the camera's rotation exactly. changePercent 1 always sets the
			// ChangeAnimation bool and 0 never does.
			Assert.Equal(camera.transform.rotation, billboard.transform.rotation);
			always.ChangeIdleAnimation();
			never.ChangeIdleAnimation();
			Assert.True(alwaysAnimator.GetBool("ChangeAnimation"));
			Assert.False(neverAnimator.GetBool("ChangeAnimation"));
		}
	}
}
