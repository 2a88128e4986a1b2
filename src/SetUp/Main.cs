/*
 * Runs an interactive sign-in through an external workflow window and also defines plain data
 * types and exceptions for online service calls. Execute first asks GetUserFieldState for the user
 * ID to prefill and whether it may be edited, and may replace both with the payments email. It
 * then builds the window options, including whether a sign-up link shows and which flow string to
 * use, and hands SaveOAuth to the window as its credentials callback. Only when the returned
 * status is at or above SUCCESS does it set expiry flags and run ProcessPostLoginSuccessful. Any
 * exception is traced and shown as a warning, and the method returns false.
 */
using System;
using ROAHelper.Model;
using System.Security;
using System.Windows;
using System.Web;
using ManagedCommon.Utils;
using Tracing = ManagedCommon.Utils.Tracing;
using ROAHelper;
using ROAHelper.Utils;
using SetUp.IPPAPIs;
using SetUp.Utils;
using IUSWrapper;

namespace SetUp
{
    namespace QIM
    {
        public class LoginUIV2
        {
            /// <summary>
            /// Runs the login workflow and reports whether it succeeded
            /// </summary>
            /// <returns>bool</returns>
            public bool Execute(bool Acctnt = false, bool ShowSignUpLink = false, string PaymentsEmailId = "", bool isReset = false,String srcforOIISignIn = "") 
            {
                // Every step, the window included, is inside this try, so any exception ends in
                // false rather than propagating to the caller.
                try
                {
                    string userid = "";
                    bool user_id_readOnly = false;
                    // GetUserFieldState resets both values itself, so the initial values above
                    // only satisfy the ref requirement.
                    GetUserFieldState(ref userid, ref user_id_readOnly);
                    // On reset, or when no stored user was found, the payments email is prefilled
                    // and left editable; if PaymentsEmailId is also "", the field starts empty.
                    if(string.IsNullOrEmpty(userid) || isReset)
                    {
                        userid = PaymentsEmailId;
                        user_id_readOnly = false;
                    }

                    IUSOptions opt = new ROAHelper.Model.IUSOptions(userid, user_id_readOnly, null);
                    if (ProxyToQB.IsAdminUser() && (!ConfigReader.IsCreateAnAccountLinkDisabledfromDCE()))
                    {
                        opt.ShowSignupLink = true;
                    }
                    else if(ShowSignUpLink && string.IsNullOrEmpty(userid))
                    {
                        opt.ShowSignupLink = true;
                    }
                    else
                    {
                        opt.ShowSignupLink = false;
                    }
                    if (!string.IsNullOrEmpty(srcforOIISignIn))
                    {
                        ProxyToQB.TrackROAE("Feature=ROAE,Workflow=" + srcforOIISignIn);
                    }
                    opt.FlowString = (Acctnt) ? "external_accountant" : "";
                    // SaveOAuth stores credentials through IPPOperationMgr and reports
                    // OPERATION_COMPLETE back to the window.
                    IUSStatusCode LoginSuccess = IUSWPFWidgetAPI.ExecuteIUSWorkflowWindow(opt, SaveOAuth);
                    // Success is judged by enum order, so any status numerically at or above
                    // SUCCESS counts.
                    if (LoginSuccess >= IUSStatusCode.SUCCESS)
                    {
                        PredictTokenExpiry.SetHardExpiryAndMigrationFlags();
                    }

                    if (LoginSuccess >= IUSStatusCode.SUCCESS)
                    {
                        // True is returned only on this path; every other status falls through to
                        // the final return false.
                        ProcessPostLoginSuccessful(Acctnt, isReset, srcforOIISignIn);

                        return true;
                    }
                }
                catch(Exception ex)
                {
                    Tracing.TraceMessage.Error("Error occured during login process. " + "QBIdentityManager.Login " + ex.ToString());
                    ESIUtility.ShowWarningMessage("Error occured during login process. Please retry.");
                }
                return false;
            }

            /// <summary>
            /// Picks the user ID by precedence: secondary IAM user, admin email, the realm's MMA
            /// user ID, or the current IAM user, with the sync user name as a last fallback.
            /// Read-only is then decided from DCE and realm state.
            /// </summary>
            private void GetUserFieldState(ref string userid, ref bool user_id_readOnly)
            {
                userid = "";
                user_id_readOnly = false;
                // This early return skips every later rule, including the sync-name fallback, and
                // always leaves the field editable.
                if (FEATURESBRIDGE.IsSecondaryAccountToBeUsed() && ProxyToQB.IsAdminUser())
                {
                    userid = QBIdentityManager.Instance.GetSecondaryIAMUser();
                    user_id_readOnly = false;
                    return;
                }

                // Read once and reused in the admin-email choice and both read-only checks below.
                bool oii_in_create_company_flow = FEATURESBRIDGE.OIIDuringCreateCompany();
                // Admin creating a company with neither a realm ID nor a company-file auth ID: the
                // admin email is the only ID available.
                if ((FEATURESBRIDGE.IsAdminUser()
                    && String.IsNullOrEmpty(FEATURESBRIDGE.GetRealmId()))
                    && oii_in_create_company_flow
                    && String.IsNullOrEmpty(FEATURESBRIDGE.GetCompanyFileAuthId()))
                {
                    userid = ProxyToQB.GetTheAdminEmailID();
                    Tracing.TraceMessage.Info("Realm is not there let's fill the user ID with admin email ID.");
                } 
                else if (FEATURESBRIDGE.IsAdminUser())
                {
                    userid = ProxyToQB.GetMMAUserIdOfRealm();
                }
                else
                {
                    userid = QBIdentityManager.Instance.GetCurrentIAMUser();
                }

                // Applies only if the earlier lookups gave null or "", the user is an admin and
                // data sync setup is complete.
                if (String.IsNullOrEmpty(userid) && ProxyToQB.IsAdminUser() && FEATURESBRIDGE.IsDataSyncSetupComplete())
                {
                    userid = IPPOperationMgr.GetSynUserName(FEATURESBRIDGE.GetCompanyFileName());
                }

                // With the guest workflow enabled, the ID is always editable, whatever was found.
                if (!ProxyToQB.IsGuestUserWorkflowDisabledFromDCE())  // guest user WF is enabled 
                {
                    user_id_readOnly = false;
                    return;
                }

                // Example: an admin with a found ID outside the create-company flow gets a locked
                // field; the same admin inside that flow is locked only if a realm ID exists, even
                // when the ID is empty.
                if (ProxyToQB.IsAdminUser() && !String.IsNullOrEmpty(userid) && !oii_in_create_company_flow)    // guest user WF is disabled
                {
                    user_id_readOnly = true;
                    return;
                }
                if (!String.IsNullOrEmpty(FEATURESBRIDGE.GetRealmId()) && ProxyToQB.IsAdminUser() && oii_in_create_company_flow)   // guest user WF is disabled
                {
                    user_id_readOnly = true;
                    return;
                }
                
                user_id_readOnly = false;
            }

            /// <summary>
            /// Runs only after a successful login; each step is gated by its own flag, so any of
            /// them may be skipped.
            /// </summary>
            private void ProcessPostLoginSuccessful(bool Acctnt, bool isReset = false, String srcforOIISignIn = "")
            {
                // The payments realm update is skipped for the accountant flow and for resets.
                if (!Acctnt && !isReset)
                {
                    ESIUtility.updatePaymentsRealmtoCore(srcforOIISignIn);
                }
                // Either realm flag triggers the last-login update, but the reclaim facts below
                // need the reclaim flag itself.
                if (OIIREALMMGMT.IsOIIRealmMgmtEnabled() || OIIREALMMGMT.IsRealmReclaimEnabled())
                {
                    Tracing.TraceMessage.Info("Update OII logged in date for MMA and Non-MMA ");
                    ESIUtility.updateOIILastLoginDate();
                }
                if (OIIREALMMGMT.IsRealmReclaimEnabled())
                {
                    Tracing.TraceMessage.Info("RealmReclaimFlowEnabled and updating further OII Track flags ");
                    ESIUtility.updateRealmReclaimFlowFacts();
                }
                // The QBDT grant check needs a realm, so it is skipped when no realm ID exists.
                if (!String.IsNullOrEmpty(FEATURESBRIDGE.GetRealmId()))
                {
                    ProxyToQB.CheckAndUpdateQBDTGrant();
                }

                if (OIIREALMMGMT.isReLoginEnabled())
                {
                    OIIREALMMGMT.setReLoginState("2");
                }

            }

            private IUSStatusCode SaveOAuth(object sender, OAuthCredentials creds)
            {
                IPPOperationMgr.IPPinstance.SaveOAuth(sender, creds);
                return IUSStatusCode.OPERATION_COMPLETE;
            }
            /// <summary>
            /// Same body and result as SaveOAuth.
            /// </summary>
            private IUSStatusCode SaveOAuth2(object sender, OAuthCredentials creds)
            {
                IPPOperationMgr.IPPinstance.SaveOAuth(sender, creds);
                return IUSStatusCode.OPERATION_COMPLETE;
            }
        }
    }
    namespace IPPCommonTypes
    {
        /// <summary>
        /// Error codes the online services answer with; the names are the codes' text.
        /// </summary>
        public enum IPPErrorCodes
        {
            /// <summary>
            /// Because none is 0, a default IPPErrorCodes value means no error; the rest number 1
            /// to 4 in declaration order.
            /// </summary>
            none = 0,
            unknown_error,
            user_exists,
            no_such_record,
            invalid_login
        }
        /// <summary>
        /// Input for a company request: name and whether it is a sample.
        /// </summary>
        public class CompanyRequest
        {
            public string CompanyName
            {
                get;
                set;
            }

            public bool IsSample
            {
                get;
                set;
            }
        }
        /// <summary>
        /// Company details returned by the service, including realm ID and sync state.
        /// </summary>
        public class CompanyResponse
        {
            public string RealmId
            {
                get;
                set;
            }

            public string QBNRegisteredCompanyName
            {
                get;
                set;
            }
            public bool IsSampleFile
            {
                get;
                set;
            }

            public string QBNCompanyUserAdminIdNumber
            {
                get;
                set;
            }
    
            public bool IsSyncEnabled
            {
                get;
                set;
            }
        }
        /// <summary>
        /// Fields for registering an account, security question and answer included.
        /// </summary>
        public class RegisterIPPAccountRequest
        {
            public string UserID
            {
                get;
                set;
            }

            public string Password
            {
                get;
                set;
            }

            public string FirstName
            {
                get;
                set;
            }

            public string LastName
            {
                get;
                set;
            }

            public string SecurityQuestion
            {
                get;
                set;
            }

            public string SecurityAnswer
            {
                get;
                set;
            }
        }
        /// <summary>
        /// Pairs the OAuth credentials with an opaque token from the same login.
        /// </summary>
        public class LoginTokens
        {
            public Intuit.IntuitSyncManager.SyncManagerServiceCommonTypes.OAuthCredentials OAuthTokens
            {
                get;
                set;
            }

            public string OpaqueToken
            {
                get;
                set;
            }
        }
        /// <summary>
        /// Basic identity of a signed-in user: ID, auth ID and names.
        /// </summary>
        public class OIIUserInfo 
        {
            public string UserId
            { 
                get; set; 
            }
            public string AuthId 
            {
                get; set;
            }
            public string FName
            { 
                get; set;
            }
            public string LName
            {
                get; set;
            }
        }
        public class IPPException : Exception
        {
            /// <summary>
            /// The private setter means the code can be set only through the constructor.
            /// </summary>
            public IPPErrorCodes errorCode { get; private set; }
            public IPPException
            (
                IPPErrorCodes errorCode, 
                string message
            )
            : 
                base(message)
            {
                this.errorCode = errorCode;
            }
        }
        public class InvalidResponseException : Exception
        {
            /// <summary>
            /// The raw response text follows the fixed prefix, so it appears unchanged in the
            /// message.
            /// </summary>
            public InvalidResponseException(string invalidResponseString)
                : base(string.Format("Unable to parse response:{0}", invalidResponseString))
            {
            }
        }
    }
}
