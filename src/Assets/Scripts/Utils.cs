using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.EventSystems;
using UnityEngine.Purchasing;

public static class Utils
{
    private static readonly DateTime Epoch = new DateTime(1970, 1, 1);

    // Difference between the server's clock and the device's, set once the server's time is known.
    private static long _systemTimeOffset;
    private static bool _systemTimeInitialized;

    #region Time

    public static long getLocalTimestamp()
    {
        return (long)(DateTime.UtcNow - Epoch).TotalSeconds;
    }

    public static long getSystemTimestamp()
    {
        return getLocalTimestamp() + _systemTimeOffset;
    }

    // The player's time follows the device's clock, shifted by the difference that the profile noted at login.
    public static long getPlayerTimestamp()
    {
        return getLocalTimestamp() + GameData.Instance.GetPlayerTimeDiff();
    }

    public static DateTime getDateTimeFromTimestamp(long timestamp)
    {
        return Epoch.AddSeconds(timestamp);
    }

    public static void initializeSystemTime(bool force)
    {
        if (_systemTimeInitialized && !force)
            return;
        _systemTimeOffset = SWIMManager.Instance.GetCurrentServerTimestamp() - getLocalTimestamp();
        _systemTimeInitialized = true;
    }

    public static string timeInSecondsToHMS(long seconds, bool hideZeroHours)
    {
        TimeSpan time = TimeSpan.FromSeconds(Math.Max(0, seconds));
        int hours = (int)time.TotalHours;
        if (hideZeroHours && hours == 0)
            return string.Format("{0:00}:{1:00}", time.Minutes, time.Seconds);
        return string.Format("{0:00}:{1:00}:{2:00}", hours, time.Minutes, time.Seconds);
    }

    public static string timeInSecondsToMS(long seconds)
    {
        TimeSpan time = TimeSpan.FromSeconds(Math.Max(0, seconds));
        return string.Format("{0:00}:{1:00}", (int)time.TotalMinutes, time.Seconds);
    }

    // Days, hours, minutes and seconds from the first one that isn't zero, at most maxParts of them ("1d 02h 30m").
    public static string timeInSecondsToDHMS(long seconds, int maxParts = 2, bool padWithZeros = false)
    {
        TimeSpan time = TimeSpan.FromSeconds(Math.Max(0, seconds));
        int[] values = { time.Days, time.Hours, time.Minutes, time.Seconds };
        string[] units = { "d", "h", "m", "s" };
        List<string> parts = new List<string>();
        for (int i = 0; i < values.Length && parts.Count < maxParts; i++)
        {
            if (parts.Count == 0 && values[i] == 0 && i < values.Length - 1)
                continue;
            parts.Add((padWithZeros && parts.Count > 0 ? values[i].ToString("00") : values[i].ToString()) + units[i]);
        }
        return string.Join(" ", parts.ToArray());
    }

    #endregion

    #region Random

    public static int PickRandomIndex(List<float> weights)
    {
        float pick = UnityEngine.Random.Range(0f, weights.Sum());
        for (int i = 0; i < weights.Count; i++)
        {
            if (pick < weights[i])
                return i;
            pick -= weights[i];
        }
        return weights.Count - 1;
    }

    public static T randomFromArray<T>(T[] array)
    {
        return array[UnityEngine.Random.Range(0, array.Length)];
    }

    public static T RandomEntry<T>(List<T> list)
    {
        return list[UnityEngine.Random.Range(0, list.Count)];
    }

    #endregion

    #region Geometry

    // Points of a circle around center on the ground plane; the last point closes the circle.
    public static Vector3[] getCirclePoints(Vector3 center, float radius, int count)
    {
        Vector3[] points = new Vector3[count];
        for (int i = 0; i < count; i++)
        {
            float angle = 2f * Mathf.PI * i / (count - 1);
            points[i] = center + new Vector3(Mathf.Cos(angle) * radius, 0f, Mathf.Sin(angle) * radius);
        }
        return points;
    }

    public static Vector2 v3To2(Vector3 vector)
    {
        return new Vector2(vector.x, vector.z);
    }

    public static float ScaleValue(float value, float fromMin, float fromMax, float toMin, float toMax)
    {
        return toMin + (value - fromMin) * (toMax - toMin) / (fromMax - fromMin);
    }

    // A lerp factor that gives the same smoothing at any frame rate (1 at 60 frames a second).
    public static float UnscaledDeltaLerp
    {
        get { return Time.unscaledDeltaTime * 60f; }
    }

    #endregion

    #region Scene

    public static GameObject findGameObjectRecursively(Transform parent, string name)
    {
        Transform child = parent.FindDeepChild(name);
        return child != null ? child.gameObject : null;
    }

    public static GameObject findGameObjectWithTagRecursively(Transform parent, string tag)
    {
        foreach (Transform child in parent)
        {
            if (child.gameObject.tag == tag)
                return child.gameObject;
            GameObject found = findGameObjectWithTagRecursively(child, tag);
            if (found != null)
                return found;
        }
        return null;
    }

    public static Canvas findParentCanvas(GameObject gameObject)
    {
        for (Transform parent = gameObject.transform; parent != null; parent = parent.parent)
        {
            Canvas canvas = parent.GetComponent<Canvas>();
            if (canvas != null)
                return canvas;
        }
        return null;
    }

    public static AudioSource add2DAudioSource(GameObject gameObject, AudioMixerGroup group, AudioClip clip, bool loop)
    {
        AudioSource source = gameObject.AddComponent<AudioSource>();
        source.outputAudioMixerGroup = group;
        source.clip = clip;
        source.loop = loop;
        return source;
    }

    // Taps on high density screens move a few pixels: the drag threshold follows the screen's density.
    public static void FixTapSwipeProblem()
    {
        if (EventSystem.current != null && Screen.dpi > 0)
            EventSystem.current.pixelDragThreshold = Mathf.RoundToInt(0.5f * Screen.dpi / 2.54f);
    }

    #endregion

    #region Data

    public static bool isHealthTypeInArray(HealthType type, HealthType[] types)
    {
        return Array.IndexOf(types, type) >= 0;
    }

    public static int[] getArrayOfIntsFromString(string text)
    {
        return text.Trim().TrimStart('[').TrimEnd(']').Split(',').Select(x => int.Parse(x.Trim())).ToArray();
    }

    // "1.12.3" -> 1012003 (each part below 1000).
    public static long VersionStringToLong(string version)
    {
        long result = 0;
        string[] parts = version.Split('.');
        for (int i = 0; i < 3; i++)
        {
            long part = 0;
            if (i < parts.Length)
                long.TryParse(parts[i], out part);
            result = result * 1000 + part;
        }
        return result;
    }

    // Runs the trials in order until one succeeds; a trial that throws counts as failed.
    public static void SequencedTrials<T>(T data, params Func<T, bool>[] trials)
    {
        foreach (Func<T, bool> trial in trials)
        {
            try
            {
                if (trial(data))
                    return;
            }
            catch (Exception)
            {
            }
        }
    }

    public static string NotNullString(string text)
    {
        return text ?? string.Empty;
    }

    public static T DeserializeData<T>(string json) where T : class
    {
        return string.IsNullOrEmpty(json) ? null : JsonUtility.FromJson<T>(json);
    }

    #endregion

    #region Platform

    public static bool isSwrveInitializedAndDownloadedResources()
    {
        return SwrveComponent.Instance != null && SwrveComponent.Instance.SDK.Initialised && SwrveComponent.Instance.SDK.UserResources != null;
    }

    public static void ForceQuit()
    {
        Application.Quit();
    }

    public static void showNativePopup(string title, string message, string okText, Action onOk, Action onDismiss)
    {
        MNPopup popup = new MNPopup(title, message);
        popup.AddAction(okText, onOk);
        if (onDismiss != null)
            popup.AddDismissListener(onDismiss);
        popup.Show();
    }

    public static AppStore GetCurrentAppStore()
    {
        return StandardPurchasingModule.Instance().appStore;
    }

    // Android's API level from the system's description ("Android OS 8.0.0 / API-26 (...)"); 0 elsewhere.
    public static int GetSDKLevel()
    {
        string os = SystemInfo.operatingSystem;
        int index = os.IndexOf("API-", StringComparison.Ordinal);
        if (index < 0)
            return 0;
        string digits = new string(os.Substring(index + 4).TakeWhile(char.IsDigit).ToArray());
        int level;
        return int.TryParse(digits, out level) ? level : 0;
    }

    // An activity that the build declares can be loaded; only Android has activities.
    public static bool IsAndroidActivityAlive(string activityClassName)
    {
        if (Application.platform != RuntimePlatform.Android)
            return true;
        try
        {
            new AndroidJavaClass(activityClassName);
            return true;
        }
        catch (AndroidJavaException)
        {
            return false;
        }
    }

    // Asks the store again for the purchases the player owns (after a profile reset or a profile download).
    // Only Apple's store restores on request; Google Play hands the owned purchases over by itself when the shop starts.
    public static void repeatAutoRestore()
    {
        if (ShopManager.Instance == null || !ShopManager.Instance.IsInitialized() || GetCurrentAppStore() != AppStore.AppleAppStore)
            return;
        ShopManager.Instance.IsRestore = true;
        ShopManager.Instance.GetAppleExtension().RestoreTransactions(result => ShopManager.Instance.IsRestore = false);
    }

    #endregion
}
