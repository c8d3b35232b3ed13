/*
 * Unit tests for single game components in a stepped frame loop, each built with Inspector.Add or
 * Set, which fill its serialized fields from name and value pairs. FrameLoop.Step advances one
 * frame and FrameLoop.Run several, so every assertion comes after a known number of frames. The
 * tests cover a missile homing onto a ground point, decoration colliders switched by scale, and
 * particle effects switched on and off by a portal, a lava splash generator and a component that
 * keeps particles running while time is paused.
 */
using UnityEngine;
using Xunit;
using static Game.Tests.Inspector;

namespace Game.Tests
{
	public class PhysicsAndParticlesTests
	{
		/// <summary>
		/// xUnit creates a new instance for each test, so the frame loop is reset before every test
		/// in this class.
		/// </summary>
		public PhysicsAndParticlesTests() { FrameLoop.Reset(); }

		[Fact]
		public void MissileFliesDownOntoItsTarget()
		{
			var missile = Add<MissileLauncher>("missile", "maxDistance", 50f, "speed", 1f);
			missile.transform.position = new Vector3(0f, 5f, 0f);
			missile.setTarget(new Vector3(10f, 0f, 0f));
			FrameLoop.Step();
			// Up to 200 frames, stopping early once the missile reports it has arrived; the
			// assertion that follows fails if 200 frames were not enough.
			for (int i = 0; i < 200 && !missile.hasReachedTarget(); i++) FrameLoop.Step();
			Assert.True(missile.hasReachedTarget());
			Assert.InRange(Vector3.Distance(missile.transform.position, new Vector3(10f, 0f, 0f)), 0f, 0.5f);
		}

		[Fact]
		public void SmallDecorationsLoseTheirColliders()
		{
			var small = Add<DecoPiece>("rock", "minColliderScale", 1f);
			small.gameObject.AddComponent<BoxCollider>();
			// Scale 0.5 is below the minimum of 1, while the boulder keeps the default scale of 1,
			// so only the rock's collider is expected to be disabled.
			small.transform.localScale = 0.5f * Vector3.one;
			var big = Add<DecoPiece>("boulder", "minColliderScale", 1f);
			big.gameObject.AddComponent<BoxCollider>();
			FrameLoop.Step();
			Assert.False(small.GetComponent<Collider>().enabled);
			Assert.True(big.GetComponent<Collider>().enabled);
		}

		[Fact]
		public void ParticleEffectsSwitchOnAndOff()
		{
			var spawn = new GameObject("spawn", typeof(ParticleSystem));
			var glow = new GameObject("glow", typeof(ParticleSystem));
			var portal = new GameObject("portal");
			// Both effects start inactive, so their activation later can only come from the
			// portal.
			spawn.SetActive(false);
			glow.SetActive(false);
			glow.transform.SetParent(portal.transform);
			Set(portal.AddComponent<PortalScript>(), "spawnEffect", spawn.GetComponent<ParticleSystem>(), "portalEffect", glow.GetComponent<ParticleSystem>(),
				"ExplosionParticles", new GameObject("boom").AddComponent<ParticleSystem>());
			FrameLoop.Run(120);
			Assert.True(spawn.activeSelf);
			Assert.False(glow.activeSelf);
			FrameLoop.Run(20);
			Assert.True(glow.activeSelf);
			portal.GetComponent<PortalScript>().TurnOffPortal();
			Assert.False(glow.GetComponent<ParticleSystem>().emission.enabled);
			// activeSelf is an object's own flag and does not change when a parent is deactivated,
			// so this check requires the portal to switch both effects off itself, including
			// spawn, which is not its child.
			portal.SetActive(false);
			Assert.False(spawn.activeSelf || glow.activeSelf);

			var splash = new GameObject("splash", typeof(ParticleSystem));
			// The splash starts inactive, so its being active after 70 frames is the generator's
			// doing.
			splash.SetActive(false);
			Add<VFX_lavaSplashGenerator>("lava", "lavaSplashEffect", new[] { splash.GetComponent<ParticleSystem>() }, "minDelay", 1, "maxDelay", 2);
			FrameLoop.Run(70);
			Assert.True(splash.activeSelf);

			var paused = new GameObject("paused", typeof(ParticleSystem), typeof(UnscaledTimeParticle)).GetComponent<ParticleSystem>();
			FrameLoop.Step();
			Time.timeScale = 0f;
			FrameLoop.Run(60);
			// Sixty frames at zero time scale are expected to advance the particle time by about
			// one second, so the particle system must follow unscaled time.
			Assert.InRange(paused.time, 0.99f, 1.01f);
		}
	}
}
