/*
 * Drives the IAM login and sync flow for a company file. A caller builds the manager in upgrade or
 * catch-all mode, may preset a state with SetState, and then calls Execute. Execute runs Validate,
 * which checks for admin rights, asks the visibility manager for the mode whether the feature may
 * show, and resolves the sync state if none was set. Only after that does GetUIMode turn the state
 * and the mode into the UI mode handed to the host window. Warnings are always traced, but they
 * are shown to the user only outside upgrade mode.
 */
using System;
using SetUp.Utils;

namespace SetUp.Windows
{
    public class IPPLoginSyncMgr
    {
        #region DLLImport
        [System.Runtime.InteropServices.DllImport("FeaturesBridge.dll", EntryPoint = "GetQBMainWindow")]
        public static extern IntPtr GetQBMainWindow();
        #endregion

        /// <summary>
        /// Starts as STATE_UKNOWN, the enum's zero value. Validate treats that value as not yet
        /// resolved and replaces it with the live state.
        /// </summary>
        private IPPLoginSyncState.IPPLOGINSYNC_STATES m_loginSyncState;
        private string m_strCompanyfile = "";
        private IntPtr m_hParentWindow = IntPtr.Zero;
        private bool m_bIsUpgrade = false;

        /// <summary>
        /// Records a tracking event that names the upgrade or catch-all path. The parent window is
        /// taken from GetQBMainWindow, not from the hParentWindow argument.
        /// </summary>
        public IPPLoginSyncMgr(IntPtr hParentWindow, string strCompanyfile, bool bIsUpgrade)
        {
            if (bIsUpgrade)
                SetUp.Utils.FEATURESBRIDGE.TrackLoginSync("UPGRADE : UpgradeLaunch");
            else
                SetUp.Utils.FEATURESBRIDGE.TrackLoginSync("CATCH_ALL : UpgradeLaunch");

            m_strCompanyfile = strCompanyfile;
            m_bIsUpgrade = bIsUpgrade;
            m_hParentWindow = GetQBMainWindow();
        }

        /// <summary>
        /// Catch-all mode, because m_bIsUpgrade keeps its false default; the company file name is
        /// read from the bridge.
        /// </summary>
        public IPPLoginSyncMgr()
        {
            m_strCompanyfile = SetUp.Utils.FEATURESBRIDGE.GetCompanyFileName();
            m_hParentWindow = IPPLoginSyncMgr.GetQBMainWindow();
        }
    
       

        /// <summary>
        /// Returns false when validation fails or when any exception occurs; exceptions are logged
        /// rather than rethrown. Validate must run before GetUIMode because it may fill
        /// m_loginSyncState.
        /// </summary>
        public bool Execute()
        {
            try
            {
                if(!Validate())
                    return false;
        
                IPPLoginUpgradeHostWin ippw = new IPPLoginUpgradeHostWin();
                return ippw.Execute(m_strCompanyfile, m_hParentWindow, GetUIMode());
            }
            catch (System.Exception ex) 
            { 
                ManagedCommon.Utils.Tracing.TraceMessage.Error("Error occured in IPPLoginSyncMgr.Execute event" + ex.ToString()); 
            }
            return false;
        }

        public IPPLoginSyncState.IPPLOGINSYNC_STATES GetCurrentState()
        {
            return IPPLoginSyncState.GetCurrentState(m_strCompanyfile);
        }

        /// <summary>
        /// Presetting any state other than STATE_UKNOWN makes Validate skip the query to
        /// IPPLoginSyncState.
        /// </summary>
        public void SetState(IPPLoginSyncState.IPPLOGINSYNC_STATES loginSyncState)
        {
            m_loginSyncState = loginSyncState;
        }

        /// <summary>
        /// Maps state and mode to a UI mode. For example, STATE_NEW_NOIAM_NOSYNC gives
        /// MODE_FIRSTTIME_UPGRADE when upgrading and MODE_SYNC_OPTEDOUT_IAMEXIST_FIRST_CHECKLOGIN
        /// otherwise. Unmatched states, such as STATE_UKNOWN, fall back to MODE_NEW_COMPANY.
        /// </summary>
        private Constants.IPPLOGIN_MODE GetUIMode()
        {   
            Constants.IPPLOGIN_MODE uiMode = Constants.IPPLOGIN_MODE.MODE_NEW_COMPANY;
            switch (m_loginSyncState)
            {
                case IPPLoginSyncState.IPPLOGINSYNC_STATES.STATE_NEW_NOIAM_NOSYNC:
                    uiMode = m_bIsUpgrade ? Constants.IPPLOGIN_MODE.MODE_FIRSTTIME_UPGRADE : Constants.IPPLOGIN_MODE.MODE_SYNC_OPTEDOUT_IAMEXIST_FIRST_CHECKLOGIN;
                    break;
                case IPPLoginSyncState.IPPLOGINSYNC_STATES.STATE_OPTEDOUT_IAMEXIST_NOSYNC:
                    uiMode = m_bIsUpgrade ? Constants.IPPLOGIN_MODE.MODE_SYNC_OPTEDOUT_IAMEXIST_FIRST_UPGRADE : Constants.IPPLOGIN_MODE.MODE_SYNC_OPTEDOUT_IAMEXIST;
                    break;
                case IPPLoginSyncState.IPPLOGINSYNC_STATES.STATE_OPTEDIN_IAMEXIST_SYNCEXIST:
                    uiMode = Constants.IPPLOGIN_MODE.MODE_IAMEXIST_SYNCEXIST;
                    break;
                case IPPLoginSyncState.IPPLOGINSYNC_STATES.STATE_UPGRADE_NOIAM_SYNCEXIST:
                    uiMode = m_bIsUpgrade ? Constants.IPPLOGIN_MODE.MODE_SYNC_NOIAM_EXIST : Constants.IPPLOGIN_MODE.MODE_SYNC_NOIAM_EXIST_CHECKLOGIN;
                    break;
            }
           return uiMode;
        }

        private bool Validate()
        {
            if (!SetUp.Utils.ProxyToQB.IsAdminUser())
            {   
                // Admin Check.
                ShowWarning("Only Admin can use this feature");
                return false;
            }
            IIPPVisibilityManagerInterface ippVisibilityMgr = IPPVisibilityMgrFactory.Instance(m_bIsUpgrade);
            // The return value is ignored. IsReadyToShowIPP reads the flags this call sets, so
            // this call must come first.
            ippVisibilityMgr.DoSystemCheck();

            if (!ippVisibilityMgr.IsReadyToShowIPP())
            {
                return false;
            }
            if (m_loginSyncState == IPPLoginSyncState.IPPLOGINSYNC_STATES.STATE_UKNOWN)
                m_loginSyncState = IPPLoginSyncState.GetCurrentState(m_strCompanyfile);

            // Unknown and already-synced states are rejected in both modes. An existing IAM
            // account without sync is rejected only when upgrading, and every remaining state
            // passes.
            switch(m_loginSyncState)
            {   
                case IPPLoginSyncState.IPPLOGINSYNC_STATES.STATE_UKNOWN:
                case IPPLoginSyncState.IPPLOGINSYNC_STATES.STATE_OPTEDIN_IAMEXIST_SYNCEXIST:
                    ShowWarning("IAM account already exists for this user or current state is unknown");
                    return false;
               case IPPLoginSyncState.IPPLOGINSYNC_STATES.STATE_OPTEDOUT_IAMEXIST_NOSYNC:
                    if(m_bIsUpgrade)
                    {
                        ShowWarning("IAM account already exists for this user.");
                        return false;
                    }
                    break;
            }
            return true;
        }

        private void ShowWarning(string warning)
        {   
            ManagedCommon.Utils.Tracing.TraceMessage.Warning(warning);
            // In upgrade mode the warning is only traced and no dialog is shown.
            if (!m_bIsUpgrade)
            {   
                SetUp.Utils.ESIUtility.ShowWarningMessage(warning);
            }
        }

    }
}
