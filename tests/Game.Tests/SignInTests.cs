using Fabric.Crashlytics;
using UnityEngine;
using UnityEngine.Audio;
using Xunit;
using static Game.Tests.Inspector;

// Sign-in through the Facebook and Google Play Games stand-ins: nobody is signed in and a login fails.
public class SignInTests
{
	// GameData as the loading scene holds it.
	internal static GameData StartGameData()
	{
		GameData gameData = Add<GameData>("GameData",
			"_pioneerTrophies", ScriptableObject.CreateInstance<PioneerTrophies>(),
			"_pioneerSkills", ScriptableObject.CreateInstance<PioneerSkills>(),
			"AudioMixerRef", new AudioMixer());
		FrameLoop.Step();
		return gameData;
	}

	[Fact]
	public void FacebookLoginFailsAndLeavesThePlayerLoggedOut()
	{
		FrameLoop.Reset();
		StartGameData();
		Add<InternetConnectionManager>("InternetConnectionManager");
		FrameLoop.Run(70);

		FBManager.InitFaceBookManager();
		FBManager.FBlogin();

		Assert.True(FBManager.IsInitialized);
		Assert.False(FBManager.IsLoggedIn);
		Assert.False(FBManager.IsInLoginState);
		Assert.Equal("False", Crashlytics.Keys["Logged_To_Facebook"]);
		Assert.True(string.IsNullOrEmpty(GameData.Instance.GetPlayerFaceBookID()));
	}

	[Fact]
	public void FailedGooglePlaySignInTurnsOffTheAutomaticSignIn()
	{
		FrameLoop.Reset();
		GameData gameData = StartGameData();
		gameData.SetDoNotAutomaticallyAuthGooglePlay(false);

		SocialManager.Instance.LogInGooglePlayGames();

		Assert.True(gameData.GetDoNotAutomaticallyAuthGooglePlay());
		Assert.Equal("False", Crashlytics.Keys["GPGS_Logged_In"]);
	}
}
