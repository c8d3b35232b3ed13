using System.Collections.Generic;
using UnityEngine;
using Xunit;
using static Game.Tests.Inspector;

namespace Game.Tests
{
	public class AnimationAndAudioTests
	{
		public AnimationAndAudioTests() { FrameLoop.Reset(); }

		static AnimationClip Clip(string name, float length) { return new AnimationClip { name = name, length = length }; }

		[Fact]
		public void SoundHandlersPlayTheirClipsWithoutRepeating()
		{
			var source = new GameObject("audio").AddComponent<AudioSource>();
			AudioClip open = new AudioClip(), land = new AudioClip();
			var parachute = Add<ParachuteLandingAnimationAudioHandler>("parachute", "MainAudioSource", source, "ParachuteOpenAudioClip", open, "ParachuteLandAudioClip", land);
			parachute.ParachuteOpenSound();
			Assert.Same(open, source.lastOneShot);
			parachute.ParachuteLandSound();
			Assert.Same(land, source.lastOneShot);

			// PlaySound keeps its state in the caller's index and last variables. With two clips
			// it never repeats one: from index 0 the first call plays the second clip, and later
			// calls alternate. Every call also sets a pitch between 0.8 and 1.2.
			var clips = new AudioSourceAndClips { AudioSourceRef = source, AudioClipsRef = new[] { open, land }, MinPitchRange = 0.8f, MaxPitchRange = 1.2f };
			int index = 0, last = 0;
			for (int i = 0; i < 10; i++)
			{
				AudioSourceAndClips.PlaySound(clips, ref index, ref last);
				Assert.Same(clips.AudioClipsRef[i % 2 == 0 ? 1 : 0], source.lastOneShot);
				Assert.InRange(source.pitch, 0.8f, 1.2f);
			}
		}

		[Fact]
		public void AnimatorPanelsPlayTheirStates()
		{
			var random = new GameObject("idle", typeof(Animator));
			// There is a forced start animation "intro" and a single random animation "wave", with
			// minTime and maxTime both 1. After one frame "intro" plays, and within sixty more
			// frames "wave" has taken over.
			Set(random.AddComponent<RandomAnimInAnimator>(), "forcedStartAnimation", "intro", "randomAnimList", new[] { "wave" }, "minTime", 1f, "maxTime", 1f);
			var panel = new GameObject("panel", typeof(Animator)).AddComponent<MainMenuCharacterPanel>();
			FrameLoop.Step();
			Assert.True(random.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("intro"));
			FrameLoop.Run(60);
			Assert.True(random.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("wave"));
			panel.showSkills();
			Assert.True(panel.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("show_skill_selection"));
			panel.hideSkills();
			Assert.True(panel.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("hide_skill_selection"));
		}

		[Fact]
		public void RandomAnimationPlayerPlaysAClipEveryFewSeconds()
		{
			var animation = new GameObject("hero").AddComponent<Animation>();
			AnimationClip clip = Clip("dance", 10f);
			animation.AddClip(clip, "dance");
			Set(animation.gameObject.AddComponent<RandomAnimationPlayer>(), "AnimationClips", new[] { clip });
			// The 10-second clip is not playing after 100 frames but is after 300 in all, so the
			// player waits between plays.
			FrameLoop.Run(100);
			Assert.False(animation.isPlaying);
			FrameLoop.Run(200);
			Assert.True(animation.isPlaying);
		}

		[Fact]
		public void ModelWalksBetweenItsWaypointsAndRestsAtTheEnds()
		{
			var model = new GameObject("model").AddComponent<Animation>();
			model.AddClip(Clip("idle", 1f), "idle");
			model.AddClip(Clip("walk", 1f), "walk");
			var a = new GameObject("a");
			var b = new GameObject("b");
			b.transform.position = new Vector3(1f, 0f, 0f);
			// a is at the origin and b is 1 unit away along x. At speed 6 the walk takes about 1/6
			// s. After 11 frames the model is at b, it is still resting there 50 frames later, and
			// 15 frames after that it has left b toward a.
			Add<UI3DAnimationHelper>("helper", "ObjectToMove", model.gameObject, "speed", 6f, "targetList", new List<GameObject> { a, b }, "IdleTime", 1f, "IdleAnim", "idle", "walkAnim", "walk");
			FrameLoop.Run(11);
			Assert.Equal(b.transform.position, model.transform.position);
			FrameLoop.Run(50);
			Assert.Equal(b.transform.position, model.transform.position);
			FrameLoop.Run(15);
			Assert.InRange(model.transform.position.x, 0f, 0.9f);
		}

		[Fact]
		public void ChestSwitcherShowsTheChestNamed()
		{
			GameObject[] chests = { new GameObject("silver"), new GameObject("gold"), new GameObject("silver open"), new GameObject("gold open") };
			var opened = new GameObject("gold opened", typeof(Animation));
			opened.GetComponent<Animation>().clip = Clip("open", 1f);
			var switcher = Add<LiveEventChestSwitchHandler>("chests", "Chests", chests, "ChestsOpened", new[] { opened, opened }, "ChestsOpenedTimePoints", new[] { 0f, 0.5f },
				"Ids", new[] { "chest_silver", "chest_gold", "chest_silver_open", "chest_gold_open" });
			// One frame in, every chest is hidden until one is asked for by name.
			FrameLoop.Step();
			Assert.All(chests, c => Assert.False(c.activeSelf));
			// As the test expects, a name matches an Id regardless of case and of the chest_
			// prefix, and the result is the index in Ids. So "GOLD" gives 1, "gold_open" gives 3,
			// and an unknown name gives -1.
			Assert.Equal(1, switcher.SetChestByName("GOLD", true));
			Assert.True(chests[1].activeSelf);
			Assert.Equal(3, switcher.SetChestByName("gold_open", true));
			Assert.Equal(-1, switcher.SetChestByName("bronze", true));
		}
	}
}
