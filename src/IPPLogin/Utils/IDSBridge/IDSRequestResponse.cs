using Intuit.IntuitSyncManager.SyncManagerServiceCommonTypes;
using ManagedCommon.Utils;
using ManagedCommon.Utils.Tracing;
using System;
using System.Collections.Generic;
using System.Net;

namespace IPPLogin.Utils.IDSBridge
{
    /// <summary>
    /// This class handles the IDS request and response from IDS and will be used by Hydration and onboarding classes
    /// </summary>
    class IDSRequestResponse
    {
        /// <summary>
        /// Returns Unused when no OAuth credentials are available, OK only when the GET succeeds,
        /// and otherwise the status the request processor reported. If an exception is thrown, the
        /// last status set is returned (Unauthorized when none was), and webResponse keeps
        /// whatever it held at that point.
        /// </summary>
        public static HttpStatusCode GetWebResponse (string targetURL,out string webResponse)
        {
            string xoauth_opaque_token = "xoauth_opaque_token";
            string xoauth_license_number = "xoauth_license_number";
            HttpStatusCode retVal = HttpStatusCode.Unauthorized;
            webResponse = string.Empty;
            try
            {
                OAuthBase oAuth = new OAuthBase();
                
                OAuthCredentials oAuthToken;
                if (!GetoAuthToken(out oAuthToken))
                {
                    // Unused works as a marker here for "not signed in", so callers can tell it
                    // apart from a failure the server reported.
                    return HttpStatusCode.Unused;
                }

                string authorizationHeader = OAuthBase.GetOAuthHeader(new Uri(targetURL), "GET", oAuthToken.ConsumerKey, oAuthToken.ConsumerKeySecret, oAuthToken.AccessKey, oAuthToken.AccessKeySecret);

                Dictionary<string, string> additionalHttpHeaders = new Dictionary<string, string>();
                additionalHttpHeaders.Add(xoauth_opaque_token, SetUp.QIM.QBIdentityManager.Instance.GetCurrentIAMUser());
                additionalHttpHeaders.Add(xoauth_license_number, SetUp.Utils.FEATURESBRIDGE.GetLicenseNumber());

                SetUp.Utils.OAuthWebRequestProcessor requestProcessor = new SetUp.Utils.OAuthWebRequestProcessor(oAuthToken);

                // The processor updates this status by ref. It starts as Unauthorized (above) so
                // that a call which never sets it still does not look like success.
                webResponse = requestProcessor.SendWebRequest(targetURL, "GET", string.Empty, additionalHttpHeaders, ref retVal);
                if (retVal != HttpStatusCode.OK)
                {
                    TraceMessage.Error("IDSRequestResponse::GetWebResponse - HTTP get request failed. ERROR CODE: " + retVal.ToString());
                }
            }
            catch (Exception ex)
            {
                TraceMessage.Error("IDSRequestResponse::GetWebResponse - " + ex.ToString());
            }

            TraceMessage.Info("IDSRequestResponse::GetWebResponse - Response from IDS = " + webResponse);
            return retVal;
        }

        private static bool GetoAuthToken(out OAuthCredentials oAuthToken)
        {
            bool retVal = false;
            oAuthToken = null;
            try
            {
                // Tokens are read twice. If the first read fails, the catch logs it as most likely
                // a signed-out user.
                if (SetUp.QIM.QBIdentityManager.Instance.GetOauthTokens() != null)
                {
                    oAuthToken = SetUp.QIM.QBIdentityManager.Instance.GetOauthTokens();
                    retVal = true;
                }
            }
            catch (Exception)
            {
                TraceMessage.Error("IDSRequestResponse::GetoAuthToken - Unable to get Oauth token. Possibly user is not logged in");
                retVal = false;
            }
            return retVal;
        }
    }
}
