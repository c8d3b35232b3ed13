// Stand-in for Swrve's scene component (SwrveComponent): holds the SDK and its config, starts the SDK when it wakes, and hands a push that the host opens to the game's listener.
using SwrveUnity;
using UnityEngine;

public class SwrveComponent : MonoBehaviour
{
	public static SwrveComponent Instance;
	public int AppId;
	public SwrveConfig Config = new SwrveConfig();
	public SwrveSDK SDK = new SwrveSDK();

	void Awake()
	{
		if (Instance != null && Instance != this) return;
		Instance = this;
		DontDestroyOnLoad(gameObject);
		SDK.Init(AppId);
	}

	/// <summary>The host's hook: the player opens the game from a push with this payload, which goes to the listener that the game registered.</summary>
	public void OpenedFromPush(System.Collections.Generic.Dictionary<string, object> notification)
	{
		if (Config.PushNotificationListener != null) Config.PushNotificationListener.OnOpenedFromPushNotification(notification);
	}

	void OnDestroy()
	{
		if (Instance == this) Instance = null;
	}
}
