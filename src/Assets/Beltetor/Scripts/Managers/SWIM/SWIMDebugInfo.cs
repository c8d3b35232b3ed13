using System;
using System.Collections.Generic;

// What the SWIM debug panel shows; SWIMManager fills it while it is registered.
public class SWIMDebugInfo
{
    public int AccountID;
    public string DeviceID;
    public DateTime ServerTime;
    public string EnvironmentType;
    public string SWIMConnectionState;
    public string ServerAddress;
    public int ServerPort;
    public string UDID;
    public string LastSWIMSocialEvent;
    public int MaxLogMessageCount = 20;
    public List<string> SWIMLog = new List<string>();
}
