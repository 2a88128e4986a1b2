/*
 * Keeps track of who is signed in for setup. It stores OAuth credentials, opaque tokens, user ids,
 * auth ids and names in one record held by a `QBIdentityManagerCache`. Every read and write goes
 * through the single instance that `Instance` returns, and that getter loads the record on first
 * use. A feature check from `FEATURESBRIDGE` sends most reads and writes to either the primary or
 * the secondary slot of the record. The sign-in paths (`LoginAs`, `CreateIPPAccount`, `SaveOAuth`)
 * first write the credentials. They then fill in user details, either from names already cached,
 * from the request, or from a user-info web request whose XML `ParseIPPUserInfoFromXML` turns into
 * an `IPPUserInfo`. The IUS helpers fetch an email or auth id with an OAuth2 header built for the
 * current IAM user.
 */
using ROAHelper.Utils;
using IUSWrapper;
using ManagedCommon.Utils.Tracing;
using SetUp.Utils;
using Intuit.IntuitSyncManager.SyncServicesConfig;
using Intuit.IntuitSyncManager.SyncManagerServiceCommonTypes;
using System;
using System.Xml;
using System.Runtime.Serialization.Json;

namespace SetUp.QIM
{
    public class QBIdentityManager
    {
        /// <summary>
        /// Each access runs the load check before returning the shared object. Methods in this
        /// class that call `Instance.GetCurrentIAMUser()` therefore repeat the check too.
        /// </summary>
        public static QBIdentityManager Instance
        {
            get
            {
                instance.LoadCacheIfNecessary();
                return instance;
            }
        }

        /// <summary>
        /// The constructor only creates the cache and does not load it. Loading waits until the
        /// first `Instance` access, so creating the static field does no database work.
        /// </summary>
        private QBIdentityManager()
        {
            m_QIMCache = new DataSyncUtils.QBIdentityManagerCache();
        }

        /// <summary>
        /// Calls `LoadRecordFromDB` only while the cache reports it is not loaded. A record that is
        /// already loaded is not refreshed here; `LoadUserInfoFromDB` and `LogOff` reload it
        /// explicitly.
        /// </summary>
        private void LoadCacheIfNecessary()
        {
            if (!(m_QIMCache.IsLoaded()))
            {
                m_QIMCache.LoadRecordFromDB();
            }
        }

        /// <summary>
        /// The only place the private constructor is called, so all callers share one cache object.
        /// </summary>
        private static readonly QBIdentityManager instance = new QBIdentityManager();

        /// <summary>
        /// Parse user information xml response to look for ErrorCode element. If ErrorCode is "0", then expecting 
        /// User element that contains user details.
        /// </summary>
        /// <param name="userInfoXML">user Info Xml as string</param>
        /// <returns>IPPUserInfo for user information for success or throws exception for other failure cases</returns>
        private IPPUserInfo ParseIPPUserInfoFromXML(String userInfoXML)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(userInfoXML);
            XmlNamespaceManager nsManager = new XmlNamespaceManager(doc.NameTable);
            // Binds the prefix used in every XPath below to the root element's own namespace, so
            // the same expressions match whatever namespace the response declares.
            nsManager.AddNamespace("apiv1", doc.DocumentElement.NamespaceURI);      // load namespace from doc

            // `GetNodeValue` turns a missing element into an empty string, so `responseErrorCode`
            // is never null when it reaches `Enum.Parse` below.
            string responseErrorCode = GetNodeValue(ref doc, "/apiv1:UserResponse/apiv1:ErrorCode", nsManager);
            // Only the exact value "0" counts as success. Any other code, or a missing `ErrorCode`
            // element, goes on to the error path.
            if (!String.IsNullOrEmpty(responseErrorCode) && responseErrorCode.Equals("0", StringComparison.OrdinalIgnoreCase))
            {
                String firstName = GetNodeValue(ref doc, "/apiv1:UserResponse/apiv1:User/apiv1:FirstName", nsManager);
                String lastName = GetNodeValue(ref doc, "/apiv1:UserResponse/apiv1:User/apiv1:LastName", nsManager);
                String emailAddress = GetNodeValue(ref doc, "/apiv1:UserResponse/apiv1:User/apiv1:EmailAddress", nsManager);
                String screenName = GetNodeValue(ref doc, "/apiv1:UserResponse/apiv1:User/apiv1:ScreenName", nsManager);
                String strIsVerified = GetNodeValue(ref doc, "/apiv1:UserResponse/apiv1:User/apiv1:IsVerified", nsManager);
                // A missing element or any text other than "true" in any letter case gives false.
                bool isVerified = String.Equals(strIsVerified, "true", StringComparison.OrdinalIgnoreCase);

                // Ids are not available from the response.
                String intuitId = screenName;
                String ippToken = String.Empty;

                // Arguments in order: empty token, verification flag, screen name, email, screen
                // name again as the id, last name, first name, empty string.
                return new IPPUserInfo(ippToken, isVerified, screenName, emailAddress, intuitId, lastName, firstName, String.Empty);
            }

            // otherwise expecting ErrorDescription and ErrorCode element
            SetUp.IPPCommonTypes.IPPErrorCodes errorCodeValue;
            try
            {
                // Enum parsing accepts a member name or a numeric string. An empty or unknown name
                // throws `ArgumentException`, which becomes `InvalidResponseException`. A numeric
                // code parses even when no member has that value, and then ends in `IPPException`.
                errorCodeValue = (SetUp.IPPCommonTypes.IPPErrorCodes)Enum.Parse(typeof(SetUp.IPPCommonTypes.IPPErrorCodes), responseErrorCode);
            }
            catch (ArgumentException)
            {
                // invalid response
                throw new SetUp.IPPCommonTypes.InvalidResponseException(userInfoXML);
            }

            // parsed out ErrorCode
            throw new SetUp.IPPCommonTypes.IPPException(errorCodeValue, "/api/v1/user/current failure, respose: " + userInfoXML);
        }

        /// <summary>
        /// Returns the inner text of the first node the XPath selects under the given namespace
        /// manager, or an empty string when nothing matches.
        /// </summary>
        private String GetNodeValue(ref XmlDocument oDoc, String xpath, XmlNamespaceManager nsManager)
        {
            XmlNode targetNode = oDoc.SelectSingleNode(xpath, nsManager);
            if (null != targetNode && targetNode.InnerText != null)
            {
                return targetNode.InnerText;
            }
            return String.Empty;
        }

        /// <summary>
        /// Sends a GET to the configured user-info address with the given credentials, then parses
        /// the reply. Request and parse exceptions are not caught here; every caller in this class
        /// wraps the call and logs the failure.
        /// </summary>
        private IPPUserInfo GetIPPUserInfo(OAuthCredentials oAuthToken)
        {
            if (oAuthToken == null)
            {
                throw new InvalidOperationException("Null OAuth credentials, cannot continue");
            }

            SetUp.Utils.OAuthWebRequestProcessor oauthWebRequestProcessor = new SetUp.Utils.OAuthWebRequestProcessor(oAuthToken);
            string userInfoResponse = oauthWebRequestProcessor.SendWebRequest(EnvConfig.Current[SyncService.IPPGetUserInfo].ToString(), "GET", string.Empty, IPP_USER_INFO_TIMEOUT);

            return ParseIPPUserInfoFromXML(userInfoResponse);
        }
        #region IUS related functions

        /// <summary>
        /// Returns the email of the current IAM user from IUS, or an empty string. A null user
        /// returns early, and every exception is logged and swallowed, so callers never see a
        /// failure.
        /// </summary>
        public string GetIAMUserEmailID()
        {
            string iamEmail = "";
            try
            {
                TraceMessage.Info("QbIdentityManager::GetIAMUserEmailID begin");
                // `GetCurrentIAMUser` picks the secondary id when the secondary feature is on, so
                // the header matches the active account slot.
                OAuth2Header header = IUSHelper.GetOAuth2Header(new ROAHelper.Model.IUSOptions(Instance.GetCurrentIAMUser(), false));   
                IUSWrapperUnit iusWrapperUnit = new IUSWrapperUnit(header);
                IUSWrapper.User user = iusWrapperUnit.GetUserInfo();
                if (null == user)
                {
                    TraceMessage.Error("QbIdentityManager::GetIAMUserEmailID : User is NULL ");
                    return string.Empty;
                }
                // A user without an email object throws `NullReferenceException` here. The general
                // catch logs it and the method returns the initial empty string.
                iamEmail = user.email.address;
                TraceMessage.Info("QbIdentityManager::GetIAMUserEmailID End");
            }
            catch (IUSWrapperException iusException)
            {
                TraceMessage.Error("QbIdentityManager::GetIAMUserEmailID Ius Exception " + iusException.Message);
            }
            catch (Exception ex)
            {
                TraceMessage.Error("QbIdentityManager::GetIAMUserEmailID general exception " + ex.Message);
            }

            return iamEmail;
        }

        /// <summary>
        /// Returns the cached auth id for the active slot if there is one. Otherwise it asks IUS
        /// and writes the answer back into that slot.
        /// </summary>
        public string GetUserAuthID()
        {
            /* Even if we have the authid here in cache,_QBMetadata , it may be invalid/logged out/different company file in case of multi company setup
             * Fetch it from IUS using IAM User as the cache might be updated with only secondary IDs in case of delete adjustment.
            */

            DataSyncUtils.QBIdentityManagerRecord rec = m_QIMCache.GetRecord();
            IPPUserInfo userInfo = null;
            // With no record at all there is no IAM user to build a header for, so the method
            // returns empty without calling IUS.
            if (null == rec)
            {
                return String.Empty;
            }
            // The same flag chooses both the slot read below and the slot written after the IUS
            // call, so a value fetched for one account never lands in the other.
            bool isSecondaryExpressUser = SetUp.Utils.FEATURESBRIDGE.IsSecondaryAccountToBeUsed();
            if (!isSecondaryExpressUser)
            {
                userInfo = rec.UserInfo;
            }
            else
            {
                userInfo = rec.SecondaryUserInfo;
            }           

            // A null or empty AuthId leads to the IUS lookup.
            if (null != userInfo && !String.IsNullOrEmpty(userInfo.AuthId))
            {
                return userInfo.AuthId;
            }
            try
            {               
                // The header is built for the IAM user of the active slot, as in
                // `GetIAMUserEmailID`.
                IUSWrapperUnit iusWrapperUnit = new IUSWrapperUnit(IUSHelper.GetOAuth2Header(new ROAHelper.Model.IUSOptions(Instance.GetCurrentIAMUser(), false)));
                IUSWrapper.User user = iusWrapperUnit.GetUserInfo();

                if (null == user)
                {
                    TraceMessage.Error("Fetched from IUS : User is NULL ");
                    return string.Empty;
                }
                // update cache as well so don't need to call next time....
                if (!isSecondaryExpressUser)
                {
                    // Caching the fetched `userId` means the next call returns at the cached-id
                    // check without a network call.
                    m_QIMCache.CacheUserAuthID(user.userId);
                }
                else
                {
                    m_QIMCache.CacheSecondaryUserAuthID(user.userId);
                }
                return user.userId;
            }
            catch (IUSWrapperException iusException)
            {
                TraceMessage.Error(iusException.Message);

            }
            catch (Exception ex)
            {
                TraceMessage.Error(ex.Message);
            }

            // When IUS fails, the cache stays unchanged, so a later call tries IUS again.
            return string.Empty;
        }

        /// <summary>
        /// Caches the credentials and a user record built from `OIIUser` without checking the
        /// secondary feature. `UserId` fills three positions and the verification flag is false.
        /// Any exception, including one from a null argument, is logged and not rethrown.
        /// </summary>
        public void SaveOAuthDetails(SetUp.IPPCommonTypes.OIIUserInfo OIIUser, OAuthCredentials oAuth)
        {
            try
            {
                IPPUserInfo userInfo = new IPPUserInfo(OIIUser.AuthId, false, OIIUser.UserId, OIIUser.UserId, OIIUser.UserId, OIIUser.LName, OIIUser.FName, string.Empty);
                m_QIMCache.CacheSyncParameters(oAuth, userInfo);
            }
            catch (Exception ex)
            {
                TraceMessage.Error("Failed to set IPP info: " + ex?.ToString());
            }
        }

        /// <summary>
        /// Stores the credentials and auth id from an OII sign-in in the slot chosen by the
        /// secondary feature. On the primary path it also stores user details.
        /// </summary>
        public void SaveOAuth(SetUp.IPPCommonTypes.OIIUserInfo OIIUser, OAuthCredentials oAuth)
        {
            String ipp_last_name = string.Empty;
            String ipp_first_name = string.Empty;
            DataSyncUtils.QBIdentityManagerRecord rec = m_QIMCache.GetRecord();
            bool isSecondaryExpressUser = SetUp.Utils.FEATURESBRIDGE.IsSecondaryAccountToBeUsed();

            // The secondary path stores only the user id, credentials and auth id, and leaves user
            // details untouched.
            if (isSecondaryExpressUser)
            {
                m_QIMCache.CacheSecondarySyncParameters(OIIUser.UserId, oAuth);
                m_QIMCache.CacheSecondaryUserAuthID(OIIUser.AuthId);
                return;
            }

            // The comparison and name reads use the record fetched before the cache writes below.
            // This way they describe the previous sign-in, not the one being saved.
            bool bDifferentUserId = false;
            if (null != rec)
            {
                bDifferentUserId = OIIUser.UserId != rec.IPPUserID;
                if (null != rec.UserInfo)
                {
                    ipp_first_name = rec.UserInfo.FirstName;
                    ipp_last_name = rec.UserInfo.LastName;
                }
            }

            // The credentials and auth id are written before user details, so they are kept even
            // if building the user record fails.
            m_QIMCache.CacheSyncParameters(OIIUser.UserId, oAuth);
            m_QIMCache.CacheUserAuthID(OIIUser.AuthId);

            //if both user name and last name are available return without querying server for USER/CURRENT or USERINFO
            if (!bDifferentUserId && !String.IsNullOrEmpty(ipp_first_name) && !String.IsNullOrEmpty(ipp_last_name)) 
            {
                // Both the early-return branch and the try block store a record built from
                // `OIIUser`'s own names. The cached names only decide which branch runs.
                IPPUserInfo userInfo = new IPPUserInfo(OIIUser.AuthId, false, OIIUser.UserId, OIIUser.UserId, OIIUser.UserId, OIIUser.LName, OIIUser.FName, string.Empty);
                m_QIMCache.SetIPPUserInfo(userInfo);
                return;
            }

            try
            {
                IPPUserInfo userInfo = new IPPUserInfo(OIIUser.AuthId, false, OIIUser.UserId, OIIUser.UserId, OIIUser.UserId, OIIUser.LName, OIIUser.FName, string.Empty);
                m_QIMCache.SetIPPUserInfo(userInfo);
            }
            catch (Exception ex)
            {
               
                TraceMessage.Error("Failed to get IPPUserInfo: " + ex.ToString());
            }
        }
        #endregion

        /// <summary>
        /// Signs in with a user id and password through the IPP API, caches the tokens, and returns
        /// them. If `Login` throws, the exception reaches the caller and nothing is cached.
        /// </summary>
        public OAuthCredentials LoginAs(String userID, String password)
        {
            String firstName = String.Empty;
            String lastName = String.Empty;

            string qbLicense = DataSyncUtils.QBInformation.GetLicenseKey();
            string qbProductId = DataSyncUtils.QBInformation.GetProductId();
            // If either value is missing, both are replaced by the fixed substitutes below, so the
            // consumer is never built from empty strings.
            if (string.IsNullOrEmpty(qbLicense)
                || string.IsNullOrEmpty(qbProductId))
            {
                TraceMessage.Error("Unable to get QB License Key and ProductId.");

                qbLicense = UNKNOWN_QBLICENSE_KEY;
                qbProductId = UNKNOWN_PRODUCTID;
            }
            IPPAPIs.IPPAPIsConsumer ippAPIsConsumer = new IPPAPIs.IPPAPIsConsumer(qbLicense, qbProductId);
           
            SetUp.IPPCommonTypes.LoginTokens tokens = ippAPIsConsumer.Login(userID, password);

            // Read before `CacheSyncParameters` so the user id and names compared below belong to
            // the previous sign-in.
            DataSyncUtils.QBIdentityManagerRecord rec = m_QIMCache.GetRecord();

            // In secondary mode only the secondary tokens are cached. No user details are stored
            // or fetched.
            if (SetUp.Utils.FEATURESBRIDGE.IsSecondaryAccountToBeUsed())
            {
                m_QIMCache.CacheSecondarySyncParameters(userID, tokens.OAuthTokens, tokens.OpaqueToken);
                return tokens.OAuthTokens;
            }

            bool bDifferentUserId = false;
            if (null != rec)
            {
                //Login Is succesfull && the previous logged in user is different && we again get user info
                bDifferentUserId = userID != rec.IPPUserID;
                if (null != rec.UserInfo)
                {
                    firstName = rec.UserInfo.FirstName;
                    lastName = rec.UserInfo.LastName;
                }
            }

            m_QIMCache.CacheSyncParameters(userID, tokens.OAuthTokens, tokens.OpaqueToken);

            //if both user and last name are available , no need to query server
            // avoid calling USER/CURRENT or USERINFO.jsp when same user logs in again
            if (!bDifferentUserId && !String.IsNullOrEmpty(firstName) && !String.IsNullOrEmpty(lastName) ) 
            {
                IPPUserInfo userInfo = new IPPUserInfo("", false, userID, userID, userID, lastName, firstName, string.Empty);
                m_QIMCache.SetIPPUserInfo(userInfo);
                return tokens.OAuthTokens;
            }

            // A failed user-info lookup is only logged. The tokens are already cached and are
            // still returned.
            try
            {
                IPPUserInfo userInfo = GetIPPUserInfo(tokens.OAuthTokens);
                m_QIMCache.SetIPPUserInfo(userInfo);
            }
            catch (Exception ex)
            {
                TraceMessage.Error("Failed to get IPPUserInfo: " + ex.ToString());
            }
            return tokens.OAuthTokens;
        }

        /// <summary>
        /// Registers a new account, caches the returned tokens in the primary slot, and stores user
        /// details taken straight from the request. Registration exceptions reach the caller before
        /// anything is cached.
        /// </summary>
        public OAuthCredentials CreateIPPAccount(SetUp.IPPCommonTypes.RegisterIPPAccountRequest newUserReq)
        {
            string qbLicense = DataSyncUtils.QBInformation.GetLicenseKey();
            string qbProductId = DataSyncUtils.QBInformation.GetProductId();
            if (string.IsNullOrEmpty(qbLicense)
                || string.IsNullOrEmpty(qbProductId))
            {
                TraceMessage.Error("Unable to get QB License Key and ProductId.");

                qbLicense = UNKNOWN_QBLICENSE_KEY;
                qbProductId = UNKNOWN_PRODUCTID;
            }
            IPPAPIs.IPPAPIsConsumer ippAPIsConsumer = new IPPAPIs.IPPAPIsConsumer(qbLicense, qbProductId);
            SetUp.IPPCommonTypes.LoginTokens tokens = ippAPIsConsumer.RegisterIPPAccount(newUserReq);

            m_QIMCache.CacheSyncParameters(newUserReq.UserID, tokens.OAuthTokens, tokens.OpaqueToken);
            
           // `UserID` fills three positions, the first argument is empty, and the flag is false.
           // This matches the record `LoginAs` builds from cached names.
           IPPUserInfo userInfo = new IPPUserInfo(string.Empty, false,
                                                   newUserReq.UserID,
                                                   newUserReq.UserID,
                                                   newUserReq.UserID,
                                                   newUserReq.LastName,
                                                   newUserReq.FirstName,
                                                   string.Empty);
            m_QIMCache.SetIPPUserInfo(userInfo);
                
            return tokens.OAuthTokens;  
        }

        public void CancelCompanyFileSetup()
        {
            // Clears the whole cache record, affecting both primary and secondary data.
            m_QIMCache.ResetCache();
        }

        /// <summary>
        /// Shows the sign-in window with the options passed through unchanged, and returns whatever
        /// `Execute` reports.
        /// </summary>
        public Boolean Login(Boolean Acctnt = false, Boolean ShowSignUpLink = false, String PaymentsEmailId = "",bool isReset = false, string srcforOIISignIn = "")
        {
            LoginUIV2 loginUI = new LoginUIV2();
            return loginUI.Execute(Acctnt,ShowSignUpLink,PaymentsEmailId,isReset, srcforOIISignIn);
        }

        /// <summary>
        /// Checks only the primary user id. The secondary slot has no effect on the result.
        /// </summary>
        public Boolean IsPrimaryAccountSetup()
        {
            DataSyncUtils.QBIdentityManagerRecord rec = m_QIMCache.GetRecord();
            if (null == rec || String.IsNullOrEmpty(rec.IPPUserID))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// The secondary check runs before the null check because `GetSecondaryIAMUser` handles a
        /// missing record by itself.
        /// </summary>
        public String GetCurrentIAMUser()
        {
            DataSyncUtils.QBIdentityManagerRecord rec = m_QIMCache.GetRecord();
            if (SetUp.Utils.FEATURESBRIDGE.IsSecondaryAccountToBeUsed())
            {
                return GetSecondaryIAMUser();
            }

            if (null != rec)
            {
                return rec.IPPUserID;
            }

            return String.Empty;
        }

        public String GetSecondaryIAMUser()
        {
            DataSyncUtils.QBIdentityManagerRecord rec = m_QIMCache.GetRecord();
            if (null != rec)
            {
                return rec.SecondaryIPPUserID;
            }

            return String.Empty;
        }

        /// <summary>
        /// Returns the credentials for the active slot, or null when there is no record or the
        /// chosen slot has none.
        /// </summary>
        public OAuthCredentials GetOauthTokens()
        {
            DataSyncUtils.QBIdentityManagerRecord rec = m_QIMCache.GetRecord();
            if (null == rec)
            {
                return null;
            }
            if (SetUp.Utils.FEATURESBRIDGE.IsSecondaryAccountToBeUsed())
            {
                // With no secondary credentials, control falls through to the final `return null`
                // rather than using the primary ones.
                if (null != rec.SecondaryCredentials)
                {
                    return rec.SecondaryCredentials;
                }
            }
            else
            {
                String firstName = String.Empty;
                String lastName = String.Empty;
                if (null != rec.UserInfo)
                {
                    firstName = rec.UserInfo.FirstName;
                    lastName = rec.UserInfo.LastName;
                }

                if (null != rec.Credentials)
                {
                    // fetch user info if first name and last name are not available
                    if (String.IsNullOrEmpty(firstName) || String.IsNullOrEmpty(lastName))
                    {
                        try
                        {
                            IPPUserInfo userInfo = GetIPPUserInfo(rec.Credentials);
                            m_QIMCache.SetIPPUserInfo(userInfo);
                        }
                        catch (Exception ex)
                        {
                            TraceMessage.Error("Failed to get IPPUserInfo: " + ex.ToString());
                        }
                    }//if (String.IsNullOrEmpty(firstName) || String.IsNullOrEmpty(lastName))
                }//if (null != rec.Credentials)

                return rec.Credentials;
            }//if(FEATURESBRIDGE.IsSecondaryAccountToBeUsed())
            return null;
        }

        /// <summary>
        /// Static, and does not touch the identity cache. The result stays empty unless
        /// `GetInstalledEmailIdFromFile` assigns the `ref` argument.
        /// </summary>
        public static string GetQBInstalledEmailId()
        {
            string installedEmailId = string.Empty;
            ProxyToQB.GetInstalledEmailIdFromFile(DataSyncUtils.QBInformation.GetLicenseKey(), ref installedEmailId);
            return installedEmailId;
        }

        /// <summary>
        /// Returns the opaque token for the active slot, or an empty string when there is no
        /// record.
        /// </summary>
        public String GetOpaqueToken()
        {
            DataSyncUtils.QBIdentityManagerRecord rec = m_QIMCache.GetRecord();
            if (SetUp.Utils.FEATURESBRIDGE.IsSecondaryAccountToBeUsed())
            {
                if (null != rec)
                {
                    return rec.SecondaryOpaqueToken;
                }
                return String.Empty;
            }//if (FEATURESBRIDGE.IsSecondaryAccountToBeUsed())
            if (null != rec)
            {
                return rec.OpaqueToken;
            }//else if(null!=rec)
            return String.Empty;
        }

        /// <summary>
        /// Always reads the primary user details, whatever the secondary feature says.
        /// </summary>
        public IPPUserInfo GetIPPUserInfo()
        {
            // This will return null if no user info stored yet
            DataSyncUtils.QBIdentityManagerRecord rec = m_QIMCache.GetRecord();
            if (null != rec)
            {
                return rec.UserInfo;
            }

            return null;
        }

        /// <summary>
        /// Empty when there is no record or no stored user details. The value comes from the
        /// primary user record only.
        /// </summary>
        public String GetFirstName()
        {
            String firstName = String.Empty;
            DataSyncUtils.QBIdentityManagerRecord rec = m_QIMCache.GetRecord();
            if (null != rec)
            {
                firstName = rec.UserInfo == null? String.Empty : rec.UserInfo.FirstName;
            }
            return firstName;
        }

        /// <summary>
        /// Same rules as `GetFirstName`, for the last name.
        /// </summary>
        public String GetLastName()
        {
            String lastName = String.Empty;
            DataSyncUtils.QBIdentityManagerRecord rec = m_QIMCache.GetRecord();
            if (null != rec)
            {
                lastName = rec.UserInfo == null ? String.Empty : rec.UserInfo.LastName;
            }
            return lastName;
        }

        /// <summary>
        /// In secondary mode only the secondary tokens are deleted, with no reload. In primary mode
        /// the tokens are deleted and the record is then reloaded so later reads see the change.
        /// </summary>
        public void LogOff()
        {
            if (SetUp.Utils.FEATURESBRIDGE.IsSecondaryAccountToBeUsed())
            {
                m_QIMCache.DeleteOAuthTokensForthisUserSecondary();
                return;
            }
            m_QIMCache.DeleteOAuthTokensForthisUser();
            m_QIMCache.LoadRecordFromDB();
        }

        public void RemoveUserIdentityInformation()
        {
            // `LogOff` runs first and depends on the secondary feature. The two deletions after it
            // run whatever the mode.
            LogOff();
            m_QIMCache.DeleteIPPUserIDForthisUser();
            m_QIMCache.DeleteIPPAuthIDForthisUser();
        }

        public void LoadUserInfoFromDB()
        {
            // Reloads the record unconditionally, unlike the check in `Instance`, which loads only
            // when nothing is loaded yet.
            m_QIMCache.LoadRecordFromDB();
        }

        /// <summary>
        /// Shared by every member of the single instance. Reads through `GetRecord` and all writes
        /// go through this one object.
        /// </summary>
        private DataSyncUtils.QBIdentityManagerCache m_QIMCache;

        //literal values, non-empty for Distribution
        private readonly String UNKNOWN_QBLICENSE_KEY = "unknown_license_key";
        /// <summary>
        /// Substitutes used by `LoginAs` and `CreateIPPAccount` when the license key or product id
        /// cannot be read.
        /// </summary>
        private readonly String UNKNOWN_PRODUCTID = "unknown_product_id";
        /// <summary>
        /// Passed as the timeout of the user-info web request. Its unit is whatever
        /// `SendWebRequest` expects.
        /// </summary>
        private readonly int IPP_USER_INFO_TIMEOUT = 1000;

    }//public class QBIdentityManager
}//namespace SetUp.QIM
