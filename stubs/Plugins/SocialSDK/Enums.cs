// Stand-in for the SWIM SDK: its enums and settings (the native SocialSDKWrapper library is not here).
using System;

namespace Swim.Social
{
    public enum EConnectionState
    {
        Disconnected, Connecting, WaitingForQuickReconnect, QuickReconnecting, WaitingForReconnect,
        WaitingForRenewingCredentials, RenewingCredentials, Reconnecting, WaitingForManualReconnect,
        Connected = 10, CheckedIn, FinishedInitialization
    }

    public enum ESocialEvent { CheckInComplete }

    public enum EErrorType { None, VersionTooOld, PlayerBanned, Maintenance }

    public enum ESCLogLevel { None, Info }

    public enum EAppStore { Unknown, Google }

    public class SDKSettingsData : IDisposable
    {
        public string UDID = string.Empty, ServerAddress = string.Empty, GameVersion = string.Empty;
        public int AppId, ServerPort;
        /// <summary>
        /// The Blowfish key, the password and the CA path are kept but never read here, since no
        /// connection is made.
        /// </summary>
        public string BlowFishKey, BlowFishPassword, ServerCAPath;
        public string NetworkIdUsedForAutoCheckin = string.Empty;
        public byte NetworkTypeUsedForAutoCheckin;

        public static SDKSettingsData Construct() { return new SDKSettingsData(); }

        // Nothing is dialled here, so there is no certificate to find.
        public void AdjustCertificatePath() { }

        public void Dispose() { }
    }

    [Serializable]
    public class ConfigurableSDKSettings
    {
        public int AppId, ServerPort;
        public string ServerAddress = string.Empty, GameVersion = string.Empty;

        public void FillSDKSettingsData(SDKSettingsData data)
        {
            data.AppId = AppId;
            data.ServerAddress = ServerAddress;
            data.ServerPort = ServerPort;
            data.GameVersion = GameVersion;
        }
    }
}
