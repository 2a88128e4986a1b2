/*
 * Classifies a company file's login-sync situation from two checks: whether a current IAM user is
 * present, and whether the file is already in sync. Each of the four true/false combinations maps
 * to exactly one state, so GetCurrentState never actually returns STATE_UKNOWN. That value is only
 * the starting default, which IPPLoginSyncMgr treats as unresolved.
 */
using System;

namespace SetUp.Windows
{
    public class IPPLoginSyncState
    {
        public enum IPPLOGINSYNC_STATES
        {
            STATE_UKNOWN,
            STATE_NEW_NOIAM_NOSYNC,
            STATE_OPTEDOUT_IAMEXIST_NOSYNC,
            STATE_OPTEDIN_IAMEXIST_SYNCEXIST,
            STATE_UPGRADE_NOIAM_SYNCEXIST
        };

        public static IPPLOGINSYNC_STATES GetCurrentState(string companyfile)
        {
            IPPLOGINSYNC_STATES eState = IPPLOGINSYNC_STATES.STATE_UKNOWN;
            
            bool IAMProvisioned = GetAdminIAMAccount();
            bool SyncEnrolled = SetUp.IPPAPIs.IPPOperationMgr.IsAlreadyInSync(companyfile);
                     
            // For example, an IAM user who is present with no sync gives
            // STATE_OPTEDOUT_IAMEXIST_NOSYNC.
            if (IAMProvisioned == false && SyncEnrolled == false)
            {
                eState = IPPLOGINSYNC_STATES.STATE_NEW_NOIAM_NOSYNC;
                return eState;
            }

            if (IAMProvisioned == true && SyncEnrolled == false)
            {
                eState = IPPLOGINSYNC_STATES.STATE_OPTEDOUT_IAMEXIST_NOSYNC;
                return eState;
            }

            if (IAMProvisioned == true && SyncEnrolled == true)
            {
                eState = IPPLOGINSYNC_STATES.STATE_OPTEDIN_IAMEXIST_SYNCEXIST;
                return eState;
            }

            if (IAMProvisioned == false && SyncEnrolled == true)
            {
                eState = IPPLOGINSYNC_STATES.STATE_UPGRADE_NOIAM_SYNCEXIST;
                return eState;
            }

            return eState;

        }

        /// <summary>
        /// An account counts as present only when the IAM user name is non-null and non-empty. Any
        /// exception is logged and counted as no account.
        /// </summary>
        private static bool GetAdminIAMAccount()
        {
            bool exist = false;
            try
            {
                string curUser = SetUp.QIM.QBIdentityManager.Instance.GetCurrentIAMUser();

                if (curUser != null && !curUser.Equals(string.Empty))
                    exist = true;
            }
            catch (Exception ex)
            {
                ManagedCommon.Utils.Tracing.TraceMessage.Error("IAM user does not exist. Error occured in IPPLoginSyncMgr.GetCurrentState.GetCurrentIAMUser event" + ex.ToString()); 
            }
            
            return exist;
        }
    }
}
