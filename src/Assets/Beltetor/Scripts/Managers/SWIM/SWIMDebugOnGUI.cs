/*
 * While enabled, this component hands its own SWIMDebugInfo to SWIMManager, asks the manager to
 * refresh it each frame, and draws it as one label per row.
 */
using Swim.Social;
using UnityEngine;

// The SWIM debug panel (console command): the connection's state and the last SWIM log lines.
public class SWIMDebugOnGUI : MonoBehaviour
{
    private const float lineHeight = 22f;
    private const float lineWidth = 600f;

    private SWIMDebugInfo debugInfo = new SWIMDebugInfo();

    /// <summary>
    /// Pairs with OnDisable, so the manager holds this info only while the panel is enabled.
    /// </summary>
    void OnEnable()
    {
        if (SWIMManager.Instance != null)
        {
            SWIMManager.Instance.RegisterDebugInfo(debugInfo);
        }
    }

    void OnDisable()
    {
        if (SWIMManager.Instance != null)
        {
            SWIMManager.Instance.UnregisterDebugInfo();
        }
    }

    void Update()
    {
        if (SWIMManager.Instance != null && SocialSDK.Instance != null)
        {
            SWIMManager.Instance.UpdateDebugInfo();
        }
    }

    void OnGUI()
    {
        int line = 0;
        drawLine(ref line, "Account: " + debugInfo.AccountID + "  Device: " + debugInfo.DeviceID);
        drawLine(ref line, "Server: " + debugInfo.ServerAddress + ":" + debugInfo.ServerPort + " (" + debugInfo.EnvironmentType + ")");
        drawLine(ref line, "Server time: " + debugInfo.ServerTime);
        drawLine(ref line, "Connection: " + debugInfo.SWIMConnectionState + "  Last event: " + debugInfo.LastSWIMSocialEvent);
        drawLine(ref line, "UDID: " + debugInfo.UDID);
        for (int i = 0; i < debugInfo.SWIMLog.Count; i++)
        {
            drawLine(ref line, debugInfo.SWIMLog[i]);
        }
    }

    /// <summary>
    /// Each call draws one row and moves the counter down: row n sits at y = 10 + n × 22, so the
    /// first log line, row 5, lands at y = 120.
    /// </summary>
    private void drawLine(ref int line, string text)
    {
        GUI.Label(new Rect(10f, 10f + line * lineHeight, lineWidth, lineHeight), text);
        line++;
    }
}
