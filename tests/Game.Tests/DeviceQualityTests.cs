/*
 * Checks two device checks, each test starting from a fresh frame loop. DeviceMemoryVerification
 * compares system memory with a server-given requirement. QualityManager picks its settings when
 * the graphics device is unknown.
 */
using UnityEngine;
using UnityEngine.Events;
using Xunit;
using static Game.Tests.Inspector;

namespace Game.Tests
{
	public class DeviceQualityTests
	{
		public DeviceQualityTests() { FrameLoop.Reset(); }

		[Fact]
		public void MemoryCheckUsesTheServerRequirementUnlessForcedAndWarnsOnce()
		{
			SystemInfo.systemMemorySize = 1000;
			var check = Add<DeviceMemoryVerification>("memory", "minimumMemoryRequirements", 500);
			var forced = Add<DeviceMemoryVerification>("forced", "minimumMemoryRequirements", 500, "forceMemoryRequirements", true);
			int warnings = 0;
			((UnityEvent)Get(check, "OnInsufficientMemory")).AddListener(() => warnings++);
			FrameLoop.Step();
			Assert.Same(check, DeviceMemoryVerification.Instance);
			// With 1000 MB of memory and a requirement of 2000, the unforced check fails and
			// raises its warning once across two calls. The forced one keeps its own 500 and
			// passes.
			check.CheckMemoryRequirementsForUserDevice(2000);
			check.CheckMemoryRequirementsForUserDevice(2000);
			forced.CheckMemoryRequirementsForUserDevice(2000);
			Assert.False(check.IsRequirementsMet);
			Assert.Equal(1, warnings);
			Assert.True(forced.IsRequirementsMet);
		}

		[Fact]
		public void UnknownGraphicsRunsAtLowQualityWithHalfResolution()
		{
			var planetEffects = new GameObject("planetFX") { tag = "Planet_FX" };
			int width = Screen.width, height = Screen.height;
			// The resolution is restored in finally because the halved resolution would otherwise
			// carry into later tests.
			try
			{
				QualityManager.CalculateQualitySettings();
				Assert.Equal(QualityManager.LOW_QUALITY, QualityManager.GetSelectedQuality());
				Assert.Equal(25, Application.targetFrameRate);
				Assert.False(planetEffects.activeSelf);
				Assert.Equal(width / 2, Screen.width);
				Assert.Equal(width, QualityManager.GetScreenWidth() * 2);
			}
			finally { Screen.SetResolution(width, height, true); }
		}
	}
}
