using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Game.Tests.Inspector;

namespace Game.Tests
{
	// Small in-level and menu widgets: version label, floating texts, hint previews, charge arrows, resettable effects.
	public class InGameWidgetsTests
	{
		public InGameWidgetsTests() { FrameLoop.Reset(); }

		[Fact]
		public void VersionLabelShowsAppVersionAndRevision()
		{
			var label = new GameObject("Version").AddComponent<Text>();
			label.gameObject.AddComponent<VersionUIHandler>();
			FrameLoop.Step();
			Assert.Equal(Application.version + " r." + SVNRevision.GetRevision(), label.text);
		}

		[Fact]
		public void FloatingTextRisesFadesAndHides()
		{
			var fade = Add<TextFloatFade>("Damage");
			fade.text = fade.gameObject.AddComponent<Text>();
			fade.Animate();
			FrameLoop.Run(60);
			Assert.True(fade.transform.localPosition.y > 2f);
			Assert.True(fade.gameObject.activeSelf);
			FrameLoop.Run(70);
			Assert.False(fade.gameObject.activeSelf);
			Assert.True(fade.text.color.a < 0.1f);
		}

		[Fact]
		public void HintPreviewShowsOnlyTheChildNamedAfterTheHint()
		{
			var parent = new GameObject("Hints").transform;
			foreach (string name in new[] { "HINT_A", "HINT_B" })
				new GameObject(name).transform.SetParent(parent);
			var preview = Add<Hints3DPreview>("Preview", "ObjectsParent", parent);

			preview.SetMission(null, "HINT_B");
			Assert.False(parent.GetChild(0).gameObject.activeSelf);
			Assert.True(parent.GetChild(1).gameObject.activeSelf);
		}

		[Fact]
		public void ChargeArrowsShowInARowTowardTheTargetAndHide()
		{
			var arrows = new ChargeIndicatorArrow[3];
			for (int i = 0; i < arrows.Length; i++)
			{
				var go = new GameObject("Arrow" + i);
				go.SetActive(false);
				arrows[i] = go.AddComponent<ChargeIndicatorArrow>();
				var image = new GameObject("Image").AddComponent<Image>();
				arrows[i].Arrow = image.gameObject.AddComponent<RectTransform>();
			}
			var indicator = Add<ChargeIndicatorArrows>("Charge", "Arrows", arrows);

			indicator.Show(new GameObject("Player"));
			Assert.All(arrows, a => Assert.True(a.gameObject.activeSelf));
			Assert.Equal(0.85f, arrows[0].Arrow.localPosition.y, 3);
			Assert.Equal(2 * 0.85f + 0.425f, arrows[1].Arrow.localPosition.y, 3);

			indicator.Hide();
			Assert.All(arrows, a => Assert.False(a.gameObject.activeSelf));
		}

		[Fact]
		public void ResettableEffectsGoBackToTheirStart()
		{
			var scaler = Add<RollingScaler>("Ring");
			FrameLoop.Run(10);
			Assert.True(scaler.transform.localScale.x > 1.05f);
			scaler.reset();
			Assert.Equal(Vector3.one, scaler.transform.localScale);

			var particles = new GameObject("Smoke").AddComponent<ParticleSystem>();
			particles.time = 2f;
			particles.gameObject.AddComponent<ResetParticleSystem>().reset();
			Assert.Equal(0f, particles.time);
		}
	}
}
