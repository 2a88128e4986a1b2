using System;

namespace SetUp.Utils
{
    public class Constants
    {
        /// <summary>
        /// Display modes of the sign-in screens. IPPLoginSyncMgr.GetUIMode names the sync states
        /// one way and the screens read them another, so those names are aliases of one mode.
        /// </summary>
        public enum IPPLOGIN_MODE
        {
            [Obsolete("The new-company mode is kept only as the default of the screens.")]
            MODE_NEW_COMPANY,
            MODE_LOGIN_ONLY,
            MODE_NUDGETO_LOGIN,
            MODE_IAMEXIST_SYNCEXIST,
            MODE_UPGRADE_NEWSTATE_NOIAM_NOSYNC,
            MODE_UPGRADE_STATE_IAMEXIST_NOSYNC,
            MODE_UPGRADE_STATE_NOIAM_SYNCEXIST,
            MODE_CATCH_ALL_NEWSTATE_NOIAM_NOSYNC,
            MODE_CATCH_ALL_STATE_IAMEXIST_NOSYNC,
            MODE_CATCH_ALL_STATE_NOIAM_SYNCEXIST,
            MODE_FIRSTTIME_UPGRADE = MODE_UPGRADE_NEWSTATE_NOIAM_NOSYNC,
            MODE_SYNC_OPTEDOUT_IAMEXIST_FIRST_CHECKLOGIN = MODE_CATCH_ALL_NEWSTATE_NOIAM_NOSYNC,
            MODE_SYNC_OPTEDOUT_IAMEXIST_FIRST_UPGRADE = MODE_UPGRADE_STATE_IAMEXIST_NOSYNC,
            MODE_SYNC_OPTEDOUT_IAMEXIST = MODE_CATCH_ALL_STATE_IAMEXIST_NOSYNC,
            MODE_SYNC_NOIAM_EXIST = MODE_UPGRADE_STATE_NOIAM_SYNCEXIST,
            MODE_SYNC_NOIAM_EXIST_CHECKLOGIN = MODE_CATCH_ALL_STATE_NOIAM_SYNCEXIST
        }

        public enum TrackingCode : ulong
        {
            QuickBooksSetupHelpLinkClick
        }
    }
}
