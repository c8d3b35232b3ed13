using UnityEngine;
using UnityEngine.Audio;
using static Game.Tests.Inspector;

// The loading scene's GameData for the tests that build their own scene (sign-in is tried from the start in MenuStartTests).
public class SignInTests
{
	// GameData as the loading scene holds it.
	internal static GameData StartGameData()
	{
		GameData gameData = Add<GameData>("GameData",
			"_pioneerTrophies", ScriptableObject.CreateInstance<PioneerTrophies>(),
			"_pioneerSkills", ScriptableObject.CreateInstance<PioneerSkills>(),
			"AudioMixerRef", new AudioMixer());
		// One frame lets the new GameData run its start before the test reads it.
		FrameLoop.Step();
		return gameData;
	}
}
