using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Game.Tests.Inspector;

namespace Game.Tests
{
	// Small in-level and menu widgets: version label, hint previews, resettable effects.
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
