// Stand-in for Simple Android Notifications (Assets.SimpleAndroidNotifications): scheduled notifications are kept in a list.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.SimpleAndroidNotifications
{
	public enum NotificationIcon { SpacePioneer }

	public class NotificationParams
	{
		public int Id;
		public TimeSpan Delay;
		public string Title, Message, Ticker, LargeIcon, GroupName, GroupSummary, ChannelId, ChannelName, CustomSound;
		public bool Sound, Vibrate, Light, Multiline;
		public NotificationIcon SmallIcon;
		public Color SmallIconColor;
	}

	public static class NotificationManager
	{
		public static readonly List<NotificationParams> Scheduled = new List<NotificationParams>();

		public static int SendCustom(NotificationParams notificationParams)
		{
			Scheduled.RemoveAll(n => n.Id == notificationParams.Id);
			Scheduled.Add(notificationParams);
			return notificationParams.Id;
		}

		public static void CancelAll() { Scheduled.Clear(); }
	}
}
