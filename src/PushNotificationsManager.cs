/*
 * Keeps a saved list of pending local notifications and mirrors it into the Android notification
 * system. Each change (create, remove, timed sweep) edits the in-memory list, cancels all system
 * notifications, resends every entry still in the future with a delay measured from now, and
 * writes the list to PlayerPrefs as Base64 text of a DataContract payload. Start loads the saved
 * list before it starts the sweep coroutine, so entries survive a restart. One instance persists
 * across scene loads, and any later copy destroys itself in Awake.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Assets.SimpleAndroidNotifications;
using System;
using System.IO;
using System.Runtime.Serialization;
using UnityEngine.SceneManagement;

public class PushNotificationsManager : MonoBehaviour
{
    /// <summary>
    /// Singleton reference, set by the first instance to run Awake.
    /// </summary>
    static PushNotificationsManager instance = null;

    /// <summary>
    /// Seconds between sweeps. The sweep also uses it as a look-ahead margin for dropping entries,
    /// and CreateAndroidNotification uses it in the minimum delay for new entries.
    /// </summary>
    private int NotificationsCheckInterval = 10;
    private string AndroidNotificationsKey = "ANDROIDNOTS";
    private string AndroidNofiticationsGroupName = "Space Pioneer";
    private string AndroidNofiticationsChannelId = "Space Pioneer";
    private bool ApplicationHasFocus = true;
    /// <summary>
    /// Gate for ScheduleAndroidNotifications, which only sends while this is false. Only
    /// CancelAndroidNotifications sets it false, so every reschedule must come after a cancel. It
    /// starts true, so nothing is sent before the first cancel.
    /// </summary>
    private bool AndroidNotificationsScheduled = true;

    /// <summary>
    /// One pending notification. ScheduledTime is an absolute timestamp in seconds, because delays
    /// in whole seconds are added to Utils.getSystemTimestamp to form it.
    /// </summary>
    [System.Serializable]
    struct AndroidPushNotification
    {
        public LocalPushNotificationIds Id;
        public long ScheduledTime;
        public string Title;
        public string Message;
        public string ChannelName;
    }
    /// <summary>
    /// CreateAndroidNotification keeps at most one entry per Id here.
    /// </summary>
    List<AndroidPushNotification> AndroidNotifications = new List<AndroidPushNotification>();

    public static PushNotificationsManager Instance
    {
        get
        {
            if (instance)
            {
                return instance.GetComponent<PushNotificationsManager>();
            }
            return null;
        }
    }

    void Awake()
    {
        // A second instance destroys its whole GameObject and leaves the first one as the
        // singleton.
        if ((instance != null) && (instance != this))
        {
            Destroy(gameObject);
        }
        else
        {
            instance = this;
            DontDestroyOnLoad(gameObject);
        }
    }

    // Use this for initialization
    void Start()
    {
        // Registers a console command that schedules a batch of test notifications.
        ConsoleCommandManager.RegisterConsoleCommand("testnot", TestNot, "TestNot");

        // Tell the game you have allowed notifications (must do for iOS)
        GameData.Instance.allowedNotifications = true;
        // Loads before the sweep coroutine starts, so the first sweep works on the saved entries.
        LoadAndroidNotificationsFromPrefs();
        StartCoroutine(ClearIncomingNotifications());

        HashSet<string> events = new HashSet<string>();
        events.Add("custom_event");
        SwrveComponent.Instance.Config.PushNotificationEvents = events;
        SwrveComponent.Instance.Config.PushNotificationListener = new CustomPushNotificationListener();
    }

    private void TestNot()
    {
        // Delays of 30 to 110 seconds are all above the 20-second minimum for new entries, so each
        // Id is added unless it is already in the list.
        ScheduleLocalNotification(LocalPushNotificationIds.NOTIFY_TEST, System.TimeSpan.FromSeconds(30),
          "Space Pioneer", "Test 1 after 30 seconds");
        ScheduleLocalNotification(LocalPushNotificationIds.NOTIFY_BASE_ATTACK, System.TimeSpan.FromSeconds(50),
            "Space Pioneer", "Test 2 after 50 seconds");
        ScheduleLocalNotification(LocalPushNotificationIds.NOTIFY_BASE_UPGRADECOMPLETE, System.TimeSpan.FromSeconds(70),
            "Space Pioneer", "Test 3 after 70 seconds");
        ScheduleLocalNotification(LocalPushNotificationIds.NOTIFY_CHEST, System.TimeSpan.FromSeconds(90),
            "Space Pioneer", "Test 4 after 90 seconds");
        ScheduleLocalNotification(LocalPushNotificationIds.NOTIFY_EVENTS, System.TimeSpan.FromSeconds(110),
            "Space Pioneer", "Test 5 after 110 seconds");
        ScheduleLocalNotification(LocalPushNotificationIds.NOTIFY_BASE_CLAIMCRYSTALS, System.TimeSpan.FromSeconds(30),
            "Space Pioneer", "Test 5 after 110 seconds");
    }

    /// <summary>
    /// Returns a localized channel display name for each Id. EVENTS and EVENTS_END share one name,
    /// and any Id without its own case gets the common channel.
    /// </summary>
    private string GetChannelName(LocalPushNotificationIds NotificationId)
    {
        switch(NotificationId)
        {
            case LocalPushNotificationIds.NOTIFY_CHEST:
                return Localizer.text("NOTIF_CHANNEL_REWARDS");
            case LocalPushNotificationIds.NOTIFY_BASE_UPGRADECOMPLETE:
                return Localizer.text("NOTIF_CHANNEL_RESEARCH_BASE");
            case LocalPushNotificationIds.NOTIFY_EVENTS:
                return Localizer.text("NOTIF_CHANNEL_EVENTS");
            case LocalPushNotificationIds.NOTIFY_EVENTS_END:
                return Localizer.text("NOTIF_CHANNEL_EVENTS");
            case LocalPushNotificationIds.NOTIFY_BASE_UNLOCKED:
                return Localizer.text("NOTIF_CHANNEL_RESEARCH_BASE");
            case LocalPushNotificationIds.NOTIFY_BASE_CLAIMCRYSTALS:
                return Localizer.text("NOTIFY_BASE_CLAIMCRYSTALS");
            default:
                return Localizer.text("NOTIF_CHANNEL_COMMON");
        }
    }

    /// <summary>
    /// Builds a channel id for each Id from a fixed prefix. Ids without their own case share the
    /// "common" suffix.
    /// </summary>
    private string GetChannelId(LocalPushNotificationIds NotificationId)
    {
        string PREFIX = "com.fennoren.modernpioneer.";
        switch (NotificationId)
        {
            case LocalPushNotificationIds.NOTIFY_CHEST:
                return PREFIX + "rewards";
            case LocalPushNotificationIds.NOTIFY_BASE_UPGRADECOMPLETE:
                return PREFIX + "reserachbase";
            case LocalPushNotificationIds.NOTIFY_EVENTS:
                return PREFIX + "events";
            case LocalPushNotificationIds.NOTIFY_EVENTS_END:
                return PREFIX + "eventsend";
            case LocalPushNotificationIds.NOTIFY_BASE_UNLOCKED:
                return PREFIX + "baseunlocked";
            case LocalPushNotificationIds.NOTIFY_BASE_CLAIMCRYSTALS:
                return PREFIX + "claimcrystals";
            default:
                return PREFIX + "common";
        }
    }

    /// <summary>
    /// Runs for the life of the object. Every NotificationsCheckInterval real-time seconds,
    /// unaffected by Time.timeScale, it drops entries due before now plus the interval. Example:
    /// with an interval of 10 and now at 1000, an entry at 1009 is removed and one at 1010 is kept.
    /// Only a removal triggers cancel, reschedule and save.
    /// </summary>
    IEnumerator ClearIncomingNotifications()
    {
        // One wait object is created once and reused on every pass of the loop.
        WaitForSecondsRealtime WFSR = new WaitForSecondsRealtime(NotificationsCheckInterval);
        while (true)
        {
            yield return WFSR;
            long CurrentTimestamp = Utils.getSystemTimestamp();

            bool ThereAreNotificationsToBeRemoved = false;
            // The loop runs backwards so that RemoveAt does not shift entries that have not yet
            // been checked.
            for (int a = (AndroidNotifications.Count - 1); a >= 0; a--)
            {
                if (AndroidNotifications[a].ScheduledTime < (CurrentTimestamp + NotificationsCheckInterval))
                {
                    ThereAreNotificationsToBeRemoved = true;
                    AndroidNotifications.RemoveAt(a);
                }
            }

            if (ThereAreNotificationsToBeRemoved)
            {
                // The cancel has to come first because it resets the flag that lets the reschedule
                // send.
                CancelAndroidNotifications();
                ScheduleAndroidNotifications();
                SaveAndroidNotificationsToPrefs();
            }
        }
    }

    public void OnApplicationQuit()
    {
    }

    /// <summary>
    /// Serializes the whole list and calls PlayerPrefs.Save to write it to storage at once.
    /// </summary>
    private void SaveAndroidNotificationsToPrefs()
    {
        MemoryStream Stream = new MemoryStream();
        DataContractSerializer formatter = new DataContractSerializer(typeof(List<AndroidPushNotification>));
        formatter.WriteObject(Stream, AndroidNotifications);
        byte[] Bytes = Stream.GetBuffer();
        Stream.Close();
        string Data = System.Convert.ToBase64String(Bytes);

        PlayerPrefs.SetString(AndroidNotificationsKey, Data);
        PlayerPrefs.Save();
    }

    private void LoadAndroidNotificationsFromPrefs()
    {
        // When the key is missing, GetString returns an empty string and the current list is kept.
        if (!string.IsNullOrEmpty(PlayerPrefs.GetString(AndroidNotificationsKey)))
        {
            string Data = PlayerPrefs.GetString(AndroidNotificationsKey);
            byte[] Bytes = System.Convert.FromBase64String(Data);

            // The list is cleared before parsing, so a failed read leaves it empty rather than
            // holding earlier contents.
            AndroidNotifications = new List<AndroidPushNotification>();
            if(Bytes.Length > 0)
            {
                MemoryStream Stream = new MemoryStream();
                Stream.Write(Bytes, 0, Bytes.Length);
                Stream.Seek(0, SeekOrigin.Begin);
                DataContractSerializer Deserializer = new DataContractSerializer(typeof(List<AndroidPushNotification>));
                // Any deserialization exception is caught and ignored, which leaves the list
                // empty.
                try
                {
                    AndroidNotifications = (List<AndroidPushNotification>)Deserializer.ReadObject(Stream);
                }
                catch(Exception)
                {
                }
                Stream.Close();
            }
        }
    }

    /// <summary>
    /// Cancels every scheduled notification through the plugin. It also clears the gate so the next
    /// ScheduleAndroidNotifications call sends.
    /// </summary>
    private void CancelAndroidNotifications()
    {
        NotificationManager.CancelAll();
        AndroidNotificationsScheduled = false;
    }

    /// <summary>
    /// Resends each future entry with Delay = ScheduledTime minus now. Example: a ScheduledTime of
    /// 1100 at now 1000 gives a 100-second delay. Entries that are not in the future are dropped,
    /// and the list is saved if any were dropped. With an empty list nothing happens, and the gate
    /// stays false.
    /// </summary>
    private void ScheduleAndroidNotifications()
    {
        if (!AndroidNotificationsScheduled && (AndroidNotifications.Count > 0))
        {
            long CurrentTimestamp = Utils.getSystemTimestamp();
            bool ThereAreNotificationsToBeRemoved = false;

            // The loop runs backwards so that RemoveAt does not skip entries.
            for (int a = (AndroidNotifications.Count - 1); a >= 0; a--)
            {
                if (AndroidNotifications[a].ScheduledTime > CurrentTimestamp)
                {
                    NotificationParams Params = new NotificationParams
                    {
                        Id = (int)AndroidNotifications[a].Id,
                        Delay = System.TimeSpan.FromSeconds(AndroidNotifications[a].ScheduledTime - CurrentTimestamp),
                        Title = AndroidNotifications[a].Title,
                        Message = AndroidNotifications[a].Message,
                        Ticker = AndroidNotifications[a].Message,
                        Sound = true,
                        Vibrate = true,
                        Light = true,
                        SmallIcon = NotificationIcon.SpacePioneer,
                        SmallIconColor = ListConfig<ColorSpecs, ColorIds>.getSpecs(ColorIds.COLOR_GALACTIC).color,
                        LargeIcon = "app_icon",
                        GroupName = AndroidNofiticationsGroupName,
                        GroupSummary = Localizer.text("NOTIF_GROUP_SUMMARY"),
                        Multiline = true,
                        ChannelId = GetChannelId(AndroidNotifications[a].Id),
                        ChannelName = GetChannelName(AndroidNotifications[a].Id),
                        CustomSound = "notify"
                    };
                    NotificationManager.SendCustom(Params);
                }
                else
                {
                    AndroidNotifications.RemoveAt(a);
                    ThereAreNotificationsToBeRemoved = true;
                }
            }
            
            if(ThereAreNotificationsToBeRemoved)
            {
                SaveAndroidNotificationsToPrefs();
            }
            
            // The flag is set even when every entry had already expired and nothing was sent.
            AndroidNotificationsScheduled = true;
        }
    }

    /// <summary>
    /// Removes every entry with this Id, saves, then resends the rest. The save and resend happen
    /// even when no entry matched.
    /// </summary>
    private void RemoveAndroidNotification(LocalPushNotificationIds Id)
    {
        for (int a = (AndroidNotifications.Count - 1); a >= 0; a--)
        {
            if (AndroidNotifications[a].Id == Id)
            {
                AndroidNotifications.RemoveAt(a);
            }
        }
        SaveAndroidNotificationsToPrefs();
        CancelAndroidNotifications();
        ScheduleAndroidNotifications();
    }

    /// <summary>
    /// Updates or adds an entry. An entry with the same Id is updated in place whatever the delay.
    /// A new entry is added only when the whole-second delay is above NotificationsCheckInterval
    /// plus 10, which is 20 with the default interval. Example: 20 s is rejected and 21 s is added.
    /// </summary>
    private void CreateAndroidNotification(LocalPushNotificationIds Id, TimeSpan delay, string title, string message, string channel = "")
    {
        int IndexOfCommonPushNotification = -1;
        long CurrentTimestamp = Utils.getSystemTimestamp();

        //One player should have one instance of each notification
        for (int a = 0; a < AndroidNotifications.Count; a++)
        {
            if (AndroidNotifications[a].Id == Id)
            {
                // The list holds a struct, a value type, so this copy is changed and then written
                // back into the list.
                AndroidPushNotification ItemToModify = AndroidNotifications[a];
                ItemToModify.ScheduledTime = CurrentTimestamp + (long)delay.TotalSeconds;
                ItemToModify.Title = title;
                ItemToModify.Message = message;
                if(!string.IsNullOrEmpty(channel))
                {
                    ItemToModify.ChannelName = channel;
                }
                AndroidNotifications[a] = ItemToModify;
                IndexOfCommonPushNotification = a;
                break;
            }
        }

        //Create new instance
        //1. Is it actually new instance? 
        //2. It must be planned far enough ahead
        if ((IndexOfCommonPushNotification == -1) && ((long)delay.TotalSeconds > (NotificationsCheckInterval + 10)))
        {
            AndroidPushNotification NewItem = new AndroidPushNotification();
            NewItem.Id = Id;
            NewItem.ScheduledTime = CurrentTimestamp + (long)delay.TotalSeconds;
            NewItem.Title = title;
            NewItem.Message = message;
            AndroidNotifications.Add(NewItem);
        }

        // Saves, cancels and reschedules on every call, even when nothing was added or changed.
        SaveAndroidNotificationsToPrefs();
        CancelAndroidNotifications();
        ScheduleAndroidNotifications();
    }

    public void ScheduleLocalNotification(LocalPushNotificationIds Id, System.TimeSpan delay, string title, string message)
    {
        CreateAndroidNotification(Id, delay, title, message);
    }

    /// <summary>
    /// Replaces the push-event set with just "custom_event", as Start does.
    /// </summary>
    public void Register()
    {
        HashSet<string> events = new HashSet<string>();
        events.Add("custom_event");
        SwrveComponent.Instance.Config.PushNotificationEvents = events;
    }

    public void CancelNotification(LocalPushNotificationIds Id)
    {
        RemoveAndroidNotification(Id);
    }

    /// <summary>
    /// Empties the list, saves it and cancels everything. No reschedule is needed, and the gate
    /// stays false, so the next creation sends straight away.
    /// </summary>
    public void CancelAllNotifications()
    {
        AndroidNotifications = new List<AndroidPushNotification>();
        SaveAndroidNotificationsToPrefs();
        CancelAndroidNotifications();
    }
}
