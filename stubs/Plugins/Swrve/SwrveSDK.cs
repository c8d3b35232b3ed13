// Stand-in for the Swrve SDK (SwrveUnity): events are kept in memory; remote resources come from swrve_resources.json in the persistent data folder when present, else none.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using UnityEngine;

namespace SwrveUnity
{
	public interface ISwrvePushNotificationListener
	{
		void OnNotificationReceived(Dictionary<string, object> notificationJson);
		void OnOpenedFromPushNotification(Dictionary<string, object> notificationJson);
	}

	public class SwrveConfig
	{
		public HashSet<string> PushNotificationEvents = new HashSet<string>();
		public ISwrvePushNotificationListener PushNotificationListener;
	}

	public class SwrveEvent
	{
		public string Name;
		public Dictionary<string, string> Payload;
	}

	public class SwrveSDK
	{
		public const string ResourcesFile = "swrve_resources.json";
		public int AppId;
		public string UserId;
		public bool Initialised;
		public int LastSwrveErrorCode = -1;
		public string LastSwrveErrorMessage;
		public readonly List<SwrveEvent> QueuedEvents = new List<SwrveEvent>();
		public readonly List<SwrveEvent> SentEvents = new List<SwrveEvent>();
		// resource id -> attribute name -> value; null until the SDK has started
		public Dictionary<string, Dictionary<string, string>> UserResources;

		public void Init(int appId)
		{
			AppId = appId;
			UserId = PlayerPrefs.GetString("swrve_user_id", Guid.NewGuid().ToString());
			PlayerPrefs.SetString("swrve_user_id", UserId);
			string path = Path.Combine(Application.persistentDataPath, ResourcesFile);
			UserResources = File.Exists(path)
				? JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, string>>>(File.ReadAllText(path))
				: new Dictionary<string, Dictionary<string, string>>();
			Initialised = true;
		}

		public T GetResourceAttribute<T>(string resourceId, string attributeName, T defaultValue)
		{
			Dictionary<string, string> resource;
			string value;
			if (UserResources == null || !UserResources.TryGetValue(resourceId, out resource) || !resource.TryGetValue(attributeName, out value))
				return defaultValue;
			try { return (T)Convert.ChangeType(value, typeof(T), System.Globalization.CultureInfo.InvariantCulture); }
			catch (FormatException) { return defaultValue; }
		}

		public void NamedEvent(string name, Dictionary<string, string> payload = null)
		{
			QueuedEvents.Add(new SwrveEvent { Name = name, Payload = payload ?? new Dictionary<string, string>() });
		}

		public void UserUpdate(Dictionary<string, string> attributes) { NamedEvent("user", attributes); }

		/// <summary>
		/// Only moves the queued events into SentEvents and sends nothing over the network, unlike
		/// Swrve's SDK, which posts the queued batch to Swrve's servers.
		/// </summary>
		public void SendQueuedEvents()
		{
			SentEvents.AddRange(QueuedEvents);
			QueuedEvents.Clear();
		}
	}
}
