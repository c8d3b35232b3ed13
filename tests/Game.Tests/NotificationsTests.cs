/*
 * Checks local notification scheduling through PushNotificationsManager, reading
 * NotificationManager.Scheduled. Also checks that opening a push notification runs its payload as
 * a deep link, seen as a change in GameData's coin balance. Each test resets the frame loop and
 * builds its own GameData through SignInTests.
 */
using System;
using System.Collections.Generic;
using Assets.SimpleAndroidNotifications;
using UnityEngine;
using Xunit;
using static Game.Tests.Inspector;

// Local notifications through the Simple Android Notifications stand-in, which keeps the scheduled ones in a list.
public class NotificationsTests
{
	[Fact]
	public void ScheduledNotificationIsHandedToTheDeviceAndCancellingRemovesIt()
	{
		FrameLoop.Reset();
		SignInTests.StartGameData();
		Add<SwrveComponent>("Swrve");
		// The colour config maps COLOR_GALACTIC to cyan, and the scheduled notification is
		// expected to carry cyan as its small icon colour.
		Add<ListConfig<ColorSpecs, ColorIds>>("Colors", "specs", new[] { new ColorSpecs { id = ColorIds.COLOR_GALACTIC, color = Color.cyan } });
		var notifications = Add<PushNotificationsManager>("PushNotificationsManager");
		FrameLoop.Step();

		notifications.ScheduleLocalNotification(LocalPushNotificationIds.NOTIFY_CHEST, TimeSpan.FromHours(1), "Space Pioneer", "Your chest is ready");

		NotificationParams scheduled = Assert.Single(NotificationManager.Scheduled);
		Assert.Equal((int)LocalPushNotificationIds.NOTIFY_CHEST, scheduled.Id);
		Assert.Equal("Your chest is ready", scheduled.Message);
		// One hour is requested, and the range accepts a stored delay of up to a minute less.
		Assert.InRange(scheduled.Delay.TotalMinutes, 59, 60);
		Assert.Equal(Color.cyan, scheduled.SmallIconColor);

		notifications.CancelNotification(LocalPushNotificationIds.NOTIFY_CHEST);
		Assert.Empty(NotificationManager.Scheduled);
	}

	[Fact]
	public void OpeningAPushNotificationRunsItsDeeplink()
	{
		FrameLoop.Reset();
		GameData gameData = SignInTests.StartGameData();
		Add<Deeplink>("Deeplink");
		FrameLoop.Step();
		int coins = gameData.getCoins();

		// The payload carries "addcoins 25" under "_sd". Deeplink is expected to run it and raise
		// the balance by exactly 25.
		new CustomPushNotificationListener().OnOpenedFromPushNotification(new Dictionary<string, object> { { "_sd", "addcoins 25" } });

		Assert.Equal(coins + 25, gameData.getCoins());
	}
}
