/*
 * Assembles a player by hand on started game data with one default weapon spec, then calls
 * TapToMove.Move to the right every frame for 60 frames and checks position, facing and rigidbody
 * velocity against the character's move speed.
 */
using UnityEngine;
using UnityStandardAssets.Characters.ThirdPerson;
using Xunit;
using static Game.Tests.Inspector;

// The player's walking through the ThirdPersonCharacter stand-in that TapToMove drives.
public class PlayerMovementTests
{
	[Fact]
	public void MovingWalksThePlayerThatWayAtItsSpeedAndTurnsIt()
	{
		FrameLoop.Reset();
		SignInTests.StartGameData();
		Add<ListConfig<WeaponSpecs, WeaponIds>>("WeaponConfig", "specs", new[] { new WeaponSpecs() });
		var player = new GameObject("Player");
		player.AddComponent<BoxCollider>();
		var body = player.AddComponent<Rigidbody>();
		CombatJobsTests.Ground(player);
		var character = player.AddComponent<ThirdPersonCharacter>();
		player.AddComponent<MeleeHandler>();
		var movement = player.AddComponent<TapToMove>();
		FrameLoop.Step();

		for (int i = 0; i < 60; i++)
		{
			movement.Move(Vector3.right);
			FrameLoop.Step();
		}

		// x should equal m_MoveSpeed to one decimal place, so 60 frames are expected to cover one
		// second of walking, with no drift in z.
		Assert.Equal(character.m_MoveSpeed, player.transform.position.x, 1);
		Assert.Equal(0f, player.transform.position.z, 3);
		Assert.Equal(1f, player.transform.forward.x, 3);
		Assert.Equal(character.m_MoveSpeed, body.velocity.magnitude, 3);
	}
}
