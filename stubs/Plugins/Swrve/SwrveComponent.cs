// Stand-in for Swrve's scene component (SwrveComponent): holds the SDK and its config, and starts the SDK when it wakes.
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

	void OnDestroy()
	{
		if (Instance == this) Instance = null;
	}
}
