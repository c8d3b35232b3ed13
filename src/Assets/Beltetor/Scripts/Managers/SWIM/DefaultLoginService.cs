using System;

namespace Swim.Social
{
    // Checks the player in to the SWIM account of their Facebook login, and checks in again after a check-in from another device.
    public class DefaultLoginService : ISwimLoginService, ISwimService
    {
        public Action LoginSuccessfull = () => { };
        public Action LoginErrorOccured = () => { };
        public Action ConflictOccured = () => { };

        private SocialSDK SDKInstance = null;
        private bool loginPending;
        private LoginType pendingLoginType;
        private string pendingFacebookId;
        private int accountIdBeforeLogin;
        private Action afterRestart;

        public void Initialize(SocialSDK SDK)
        {
            SDKInstance = SDK;
            SDK.OnSocialEvent += SDK_OnSocialEvent;
        }

        public void LoginWithFacebook(LoginType loginType, string facebookId)
        {
            if (string.IsNullOrEmpty(facebookId) || !SDKInstance.IsCheckedIn)
            {
                LoginErrorOccured();
                return;
            }

            loginPending = true;
            pendingLoginType = loginType;
            pendingFacebookId = facebookId;
            accountIdBeforeLogin = GameData.Instance.GetLastValidSWIMAccountID();
            SDKInstance.CheckOut();
            SDKInstance.CheckInWithNetwork((byte)ENetworkType.Facebook, facebookId, GameData.Instance.getPlayerName());
        }

        public void Restart(Action afterRestart)
        {
            this.afterRestart = afterRestart;
            if (SDKInstance.ConnectionState == EConnectionState.Connected)
            {
                // checked out (by a check-in from another device): check in again
                SDKInstance.CheckIn(GameData.Instance.getPlayerName());
            }
            else
            {
                SWIMManager.Instance.StartReconnect();
            }
        }

        private void SDK_OnSocialEvent(ESocialEvent socialEvent)
        {
            if (socialEvent != ESocialEvent.CheckInComplete)
            {
                return;
            }

            GameData.Instance.SetLastSWIMAccountID(SDKInstance.AccountID);

            if (afterRestart != null)
            {
                Action restarted = afterRestart;
                afterRestart = null;
                restarted();
            }

            if (!loginPending)
            {
                return;
            }
            loginPending = false;

            // the Facebook login belongs to another account than the one the player's profile plays with (a new profile
            // has none yet): back to the player's own account until the player chooses to continue with the other one
            if (pendingLoginType == LoginType.Initial && SDKInstance.AccountID != accountIdBeforeLogin)
            {
                SDKInstance.CheckOut();
                SDKInstance.CheckIn(GameData.Instance.getPlayerName());
                ConflictOccured();
                return;
            }

            SDKInstance.SetupAutoCheckIn((byte)ENetworkType.Facebook, pendingFacebookId);
            LoginSuccessfull();
        }
    }
}
