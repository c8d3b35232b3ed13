/*
 * Keeps one persistent instance that decides at intervals whether the game is online. Update fires
 * on a timer: when the device reports no network it marks the state offline at once, otherwise it
 * starts checkConnection, which waits for the social SDK to leave any connecting state and then
 * reads its connection state. isConnected returns true only after a check has finished, and
 * forceCheckConnection clears that flag and brings the next check forward.
 */
using UnityEngine;
using System.Collections;
using System;
using Swim.Social;

public class InternetConnectionManager : MonoBehaviour 
{
	static InternetConnectionManager _instance = null;
    float _connectionCheckTime = 0;
    bool _internetReachability;
    bool _isConnected;
    bool _connectionChecked;
    bool _checkConnectionRunning;
    public float connectionCheckInterval = 5f;
    public float ingameConnectionCheckInterval = 15f;
    public float pingTimeOutInSecounds = 1f;
    public string[] pingUrlList = { "google-public-dns-a.google.com", "www.ebay.com", "facebook.com" };
    public string[] androidPingUrlList = { "facebook.com", "live.com", "time.is", "en.wikipedia.org/wiki/Blebleble" };
    public float _connectionCheckInterval = 5f;

    public static InternetConnectionManager Instance
    {
        get
        {
            if (_instance)
                return _instance;
            else
                return null;
        }
    }
	
	void Awake()
	{
        if (!_instance)
        {
            _instance = this;

            DontDestroyOnLoad(gameObject);
        }
        else 
			Destroy(gameObject);

        // This also runs on a duplicate after its Destroy is queued, so the surviving instance
        // gets the gameplay or menu interval, chosen by whether a LevelController object is in the
        // scene.
        if (GameObject.Find("LevelController"))
        {
            Instance.setCheckConnectionInterval(ingameConnectionCheckInterval);
        }
		else
        {
            Instance.setCheckConnectionInterval(connectionCheckInterval);
        }
    }

    void Start()
    {
        ConsoleCommandManager.RegisterConsoleCommand("net", netCmd, "display information about connection");
        // The first check comes one second after start. Until a check finishes the state is
        // presumed connected, but isConnected still reports false because _connectionChecked is
        // false.
        _connectionCheckTime = Time.time + 1;
        _checkConnectionRunning = false;
        _connectionChecked = false;
        _internetReachability = true;
        _isConnected = true;
    }
		
	void Update()
	{
		// Time.time is scaled game time, so no checks happen while Time.timeScale is 0.
		if(Time.time >= _connectionCheckTime)
        {
            _connectionCheckTime = Time.time + _connectionCheckInterval;

            if (Application.internetReachability == NetworkReachability.NotReachable)
            {
                _internetReachability = false;
                _connectionChecked = true;
                _isConnected = false;
            }
            else
            {
                _internetReachability = true;
            }

            // The running flag keeps timer ticks from stacking coroutines while one is still
            // waiting on the SDK.
            if (_internetReachability && !_checkConnectionRunning)
            {
                StartCoroutine(checkConnection());
            }
        }
	}

    public bool getInternetReachability()
    {
        return _internetReachability;
    }
		
	public void setCheckConnectionInterval(float checkIntervalInSeconds)
	{
		_connectionCheckInterval = checkIntervalInSeconds;
	}

    public bool isConnected()
    {
        return _isConnected && _connectionChecked;
    }

    public bool wasConnectionChecked()
    {
        return _connectionChecked;
    }

    /// <summary>
    /// Forces a connection check to the server
    /// </summary>
    public void forceCheckConnection(float delay = 0f)
    {
        // With a delay of 0, the next Update starts a check.
        _connectionCheckTime = Time.time + delay;
        _connectionChecked = false;
    }

    /// <summary>
    /// Checks the connection to the server
    /// </summary>
    public IEnumerator checkConnection(System.Action isOnlineAction = null, System.Action isOfflineAction = null)
    {
        _checkConnectionRunning = true;
        yield return CoroutineUtils.General.WaitForEndOfFrame;
        
        // Yields one frame at a time for as long as the SDK exists and is connecting, so a single
        // check can span many frames.
        while (SocialSDK.Instance && SocialSDK.IsAnyConnectingState(SocialSDK.Instance.ConnectionState))
        {
            yield return null;
        }

        // With no SDK instance the game counts as online. Otherwise it needs reachability plus a
        // state at or past Connected in the enum's order.
        _isConnected = SocialSDK.Instance == null || (_internetReachability && SocialSDK.Instance.ConnectionState >= EConnectionState.Connected);

        if (_isConnected && isOnlineAction != null)
        {
            isOnlineAction();
        }
        else if (!_isConnected && isOfflineAction != null)
        {
            isOfflineAction();
        }
        _checkConnectionRunning = false;
        _connectionChecked = true;
	}

    void netCmd()
    {
    }
}
