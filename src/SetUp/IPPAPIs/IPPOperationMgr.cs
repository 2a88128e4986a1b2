using System;
using System.Text.RegularExpressions;
using System.Windows;
using ROAHelper.Model;
using ROAHelper.Utils;
using ManagedCommon.Utils.Tracing;
using SetUp.IPPCommonTypes;
using SetUp.QIM;
using Intuit.IntuitSyncManager.SyncManagerServiceCommonTypes;
using SetUp.IPPAPIs;
using DataSyncUtils;

namespace SetUp.IPPAPIs
{
    using SetUp.Utils;
    using OAuthCredentials = Intuit.IntuitSyncManager.SyncManagerServiceCommonTypes.OAuthCredentials;
    /// <summary>
    /// Process-wide holder of the sign-in credentials, the created company's realm and the
    /// start-sync choice for the setup flow.
    /// </summary>
    public class IPPOperationMgr
    {
        #region Data Members

        private string ippRealmId = string.Empty;
        private IPPAPIsConsumer ippAPIsConsumer = null;
        private bool canWeSkipThis = false;
        private static IPPOperationMgr ippInstance = null;
        private bool m_bIsStartSyncChecked = false;
        #endregion

        #region Constructors

        private IPPOperationMgr()
        {
            ippAPIsConsumer = new IPPAPIsConsumer(DataSyncUtils.QBInformation.GetLicenseKey(), DataSyncUtils.QBInformation.GetProductId());
            oAuthCredentials = new OAuthCredentials();
            companyResponse = new CompanyResponse();
        }
        #endregion

        #region Operation Members
        /// <summary>
        /// Lazy creation without locking; the first access also reads the license key and product
        /// id once for the client.
        /// </summary>
        public static IPPOperationMgr IPPinstance
        {
            get
            {
                if (ippInstance == null)
                {
                    ippInstance = new IPPOperationMgr();
                }
                return ippInstance;
            }
        }

        private OAuthCredentials oAuthCredentials = null;
        public OAuthCredentials GetoAuthCredentials()
        {
            return oAuthCredentials; 
        }
        /// <summary>
        /// Loads stored tokens only when the current ones are incomplete, so tokens from a fresh
        /// login are not overwritten.
        /// </summary>
        public void SetoAuthCredentials()
        {
            if (oAuthCredentials == null || oAuthCredentials.AccessKey == null || oAuthCredentials.AccessKeySecret == null)
            {
                oAuthCredentials = QBIdentityManager.Instance.GetOauthTokens();
                ippAPIsConsumer.OAuthTokens = oAuthCredentials;
            }
        }

        private CompanyResponse companyResponse = null;
        public CompanyResponse GetCompResponse()
        {
            return companyResponse; 
        }

        public bool IsStartSyncChecked 
        {
            get { return this.m_bIsStartSyncChecked; }
            set
            {
                this.m_bIsStartSyncChecked = value;
            }
        }

        public string IppRealmId
        {

            get { return ippRealmId; }
            set { ippRealmId = value; }
        }

        public bool LoginAndGetOAuthTokens(string userID, string password)
        {
            bool bRet = true;
            //Get the access tokens with the user/pass
            oAuthCredentials = QBIdentityManager.Instance.LoginAs(userID, password);
            ippAPIsConsumer.OAuthTokens = oAuthCredentials;

            return bRet;
        }

        /// <summary>
        /// Copies the helper-model credentials into the sync type and also hands them to the API
        /// client, so CreateCompany uses them. Always returns true; failures come out as exceptions
        /// from the save calls.
        /// </summary>
        public bool SaveOAuth(object sender, ROAHelper.Model.OAuthCredentials creds)
        {
            OAuthCredentials newcreds = new OAuthCredentials()
            {
                AccessKey = creds.AccessKey,
                AccessKeySecret = creds.AccessKeySecret,
                ConsumerKey = creds.ConsumerKey,
                ConsumerKeySecret = creds.ConsumerKeySecret
            };
            OIIUserInfo userinfo = new OIIUserInfo()
            {
                FName = creds.FName,
                LName = creds.LName,
                UserId = creds.Email,
                AuthId = creds.AuthId
            };
            oAuthCredentials = newcreds;
            // Which save path runs depends on how the login was reached; both receive the same
            // user info and tokens.
            if (ROAHelper.Utils.TokenAndUserInfoMngt.IsSaveToDBFromLoginOffFromDCE())
                QBIdentityManager.Instance.SaveOAuth(userinfo, newcreds);
            else
                QBIdentityManager.Instance.SaveOAuthDetails(userinfo, newcreds);
            ippAPIsConsumer.OAuthTokens = oAuthCredentials;
            return true;
        }

        /// <summary>
        /// Clears the flow state but keeps the credentials, so a new company can be set up under
        /// the same sign-in.
        /// </summary>
        public void ResetIPPOpsMgr()
        {
            IsStartSyncChecked = false;
            IppRealmId = string.Empty;
            companyResponse = new CompanyResponse();
        }

        public bool CreateIPPAccount(RegisterIPPAccountRequest newUserReq)
        {
            bool bRet = true;
            //Create Intuit account and get access tokens
            oAuthCredentials = QBIdentityManager.Instance.CreateIPPAccount(newUserReq);
            ippAPIsConsumer.OAuthTokens = oAuthCredentials;
            return bRet;
        }

        public static string GetCurrentIAMUser()
        {
            return QBIdentityManager.Instance.GetCurrentIAMUser();
        }

        public bool PingIPPHealth()
        {
            return ippAPIsConsumer.PingIPP();
        }

        public bool CheckUsrExists(string userID)
        {
            return ippAPIsConsumer.DoesUserExists(userID);
        }
        /// <summary>
        /// Does nothing unless the user chose to start sync; the realm passed is whatever
        /// CreateIPPCompany last stored, possibly empty.
        /// </summary>
        public void StartSetupForCompanyFileAtFileOpen()
        {
            if (IsStartSyncChecked)
            {
                // The IPPOperationsMgr is initiated by the Setup when it does a login.
                // the login succeeds and hence the object is created. Hence, calling the
                // static function QBInformation.GetOAuthToken* in file_open case is failing 
                // as it doesn't have all it needs to return success!
                // Since the Login in this case is available, calling the static function is redundant
                // Pass the Login tokens to the companyfilesync starter class.
                // Note that it doesnt alter the CFsync class's basic 'static-ness'
                // Its just that no one needs to call anything static anymore.
                DataSyncUtils.CompanyFileSyncStarter csfilestarter = DataSyncUtils.CompanyFileSyncStarter.Instance();
                csfilestarter.SetSyncParameters(GetoAuthCredentials(), GetCompResponse().RealmId);
                csfilestarter.StartSetupForCompanyFileAtFileOpen();
            }
        }

        public void StartSetupForCompanyFileAtNow()
        {
            if (IsStartSyncChecked)
            {
                // The IPPOperationsMgr is initiated by the Setup when it does a login.
                // the login succeeds and hence the object is created. Hence, calling the
                // static function QBInformation.GetOAuthToken* in file_open case is failing 
                // as it doesn't have all it needs to return success!
                //Since the Login in this case is available, calling the static function is redundant
                // Pass the Login tokens to the companyfilesync starter class.
                // Note that it doesnt alter the CFsync class's basic 'static-ness'
                // Its just that no one needs to call anything static anymore.
                DataSyncUtils.CompanyFileSyncStarter csfilestarter = DataSyncUtils.CompanyFileSyncStarter.Instance();
                csfilestarter.SetSyncParameters(GetoAuthCredentials(), GetCompResponse().RealmId);
                csfilestarter.StartSetupForCompanyFileNow();
            }
        }

        public bool CanWeSkipThis()
        {
            return canWeSkipThis;
        }

        public void SetSkipThis(bool bOktoSkip)
        {
            canWeSkipThis = bOktoSkip;
        }

        public void CancelLogin()
        {
            IsStartSyncChecked = false;
            QBIdentityManager.Instance.CancelCompanyFileSetup();
            // Dropping the credentials makes the next SetoAuthCredentials reload the stored
            // tokens.
            oAuthCredentials = null;
        }
        #region IPP Company Operation Members
        /// <summary>
        /// A realm saved for setup takes priority over creating a company, so repeated setup
        /// attempts reuse one online company instead of creating another each time.
        /// </summary>
        public bool CreateIPPCompany(string strCompanyFile, bool bSample)
        {
            string strExistingRealmToBeUsed = DataSyncUtils.QBInformation.GetRealmToBeUsedForSetup();
            bool bRet = true;
            if (String.IsNullOrEmpty(strExistingRealmToBeUsed))
            {
                
                CompanyRequest companyReq = new CompanyRequest();
                companyReq.CompanyName = strCompanyFile;
                companyReq.IsSample = bSample;
                companyResponse = ippAPIsConsumer.CreateCompany(companyReq);

                // For the transaction sets up resulting in company technical set up failures - while both
                // entitlement and Account setup succeed - this will hold back the setup until done.
                DataSyncUtils.QBInformation.SetRealmToBeUsedForSetup(companyResponse.RealmId);
            }
            else
            {
                TraceMessage.Info("Found a RealmToBeUsedForSetup in cf_sysinfo, re-using: " + strExistingRealmToBeUsed);
                // The cached response is replaced by one holding only the saved realm id; its
                // other fields go back to defaults.
                if (String.IsNullOrEmpty(companyResponse.RealmId) || companyResponse.RealmId != strExistingRealmToBeUsed)
                {
                    TraceMessage.Info(String.Format("RelamToBeUsedForSetup={0} is not same as current company response realm", strExistingRealmToBeUsed));
                    companyResponse = new CompanyResponse()
                    {
                        RealmId = strExistingRealmToBeUsed
                    };
                }
            }
            
            // Always returns true; callers must read IppRealmId, which is empty when no realm was
            // obtained.
            if (!String.IsNullOrEmpty(companyResponse.RealmId))
            {
                IppRealmId = companyResponse.RealmId;
                return bRet;
            }
            
            IppRealmId = String.Empty;
             
            return bRet;
        }

        /// <summary>
        /// Any failure reading the setup state is logged and treated as not in sync.
        /// </summary>
        public static bool IsAlreadyInSync(string companyfile)
        {
            try
            {
                return SetUp.Utils.FEATURESBRIDGE.IsDataSyncSetupComplete();
            }
            catch (System.Exception ex)
            {
                ManagedCommon.Utils.Tracing.TraceMessage.Error("error occured in IsAlreadyInSync event" + ex.ToString());
            }
            return false;
        }

        public static bool IsValidEmail(string strInput)
        {
            return System.Text.RegularExpressions.Regex.IsMatch(strInput, @"^([\w-\.]+)@((\[[0-9]{1,3}\.[0-9]{1,3}\.[0-9]{1,3}\.)|(([\w-]+\.)+))([a-zA-Z]{2,}|[0-9]{1,3})(\]?)$");
        }
        
        public static string GetSynUserName(string companyfile)
        {
            string syncUserName = "";
            try
            {
                // A null company file throws here, and the catch below turns that into an empty
                // user name.
                if (!companyfile.Equals(string.Empty))
                {
                    string result = SetUp.Utils.FEATURESBRIDGE.GetSyncPreFillUserName();
                    if (!String.IsNullOrEmpty(result) && IsValidEmail(result))
                    {
                        syncUserName = result;
                    }
                }
            }
            catch (System.Exception ex)
            {
                ManagedCommon.Utils.Tracing.TraceMessage.Error("error occured in GetSynUserInfo event" + ex.ToString());
            }
            return syncUserName;
        }

        public static string GetRealmToBeUsed()
        {
            return DataSyncUtils.QBInformation.GetRealmToBeUsedForSetup();
        }

        #endregion
        #endregion
    }
}
