using System.IO;
using Game.Tests;
using GoogleMobileAds.Api;
using SwrveUnity;
using UnityEngine;
using UnityEngine.UI;
using UnityStandardAssets.Characters.ThirdPerson;
using Xunit;

// The player in combat: moving, shooting, bullets and hits, health and status, pickups, items and allies.
public class CombatJobsTests : System.IDisposable
{
	/// <summary>The next tests start with no saved profile.</summary>
	public void Dispose()
	{
		FrameLoop.Reset();
		PlayerPrefs.DeleteAll();
		PlayerPrefs.Save();
		MobileAds.Fill = false;
		File.Delete(Path.Combine(Application.persistentDataPath, SwrveSDK.ResourcesFile));
	}

	/// <summary>The Game scene of a mission that lasts, its player able to walk.</summary>
	static LevelController Level()
	{
		MissionJobsTests.StartGame(0);
		Inspector.Add<ListConfig<WeaponSpecs, WeaponIds>>("WeaponConfig", "specs", new[] { new WeaponSpecs() });
		LevelController level = MissionJobsTests.Level(new[] { MissionJobsTests.Objective<KillXEnemies>(false, "enemiesToKill", 99) });
		new GameObject("EventSystem").AddComponent<UnityEngine.EventSystems.EventSystem>();
		level.player.AddComponent<BoxCollider>();
		level.player.AddComponent<Rigidbody>();
		level.player.AddComponent<ThirdPersonCharacter>();
		return level;
	}

	[Fact]
	public void TheJoystickWalksThePlayerAndTheCameraFollowsAndShakes()
	{
		LevelController level = Level();
		var joystick = new GameObject("Joystick", typeof(RectTransform), typeof(Image));
		new GameObject("Inner", typeof(RectTransform), typeof(Image)).transform.SetParent(joystick.transform, false);
		JoystickHandler stick = joystick.AddComponent<JoystickHandler>();
		level.player.AddComponent<MeleeHandler>();
		Inspector.Set(level.player.AddComponent<TapToMove>(), "joystick", joystick);
		FrameLoop.Run(120);

		Vector3 start = level.player.transform.position;
		stick.OnPointerDown(new Vector2(100, 1));
		FrameLoop.Run(60);
		Vector3 walked = level.player.transform.position;
		Vector3 way = walked - start;
		Assert.True(way.x > 1f && way.z < -1f);
		Assert.True(Mathf.Abs(way.x + way.z) < 0.1f);

		stick.OnPointerUp(Vector2.zero);
		FrameLoop.Run(10);
		Assert.Equal(walked, level.player.transform.position);
		CameraFollow follow = level.mainCamera.GetComponent<CameraFollow>();
		Vector3 still = level.mainCamera.transform.position;
		Assert.Equal(walked.x + follow.xOffset, still.x, 1);

		follow.shake(0.5f, 2f);
		FrameLoop.Step();
		Assert.NotEqual(still, level.mainCamera.transform.position);
		FrameLoop.Run(40);
		Assert.Equal(still, level.mainCamera.transform.position);
	}
}
