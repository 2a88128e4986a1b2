/*
 * Asks an IAM hydration service to turn an https target URL into a hydration URL, using one of two
 * paths. GetHydrationURLFromIAM signs with the signed-in user's stored OAuth credentials and sends
 * identity and license headers through a request processor. GetHydrationURLFromIAMOAuth2 uses
 * headers from IUSHelper. Both reject non-https targets with IsHttps and build the request as the
 * GetIAMServerUrl address plus an encoded target_url query. The OAuth2 path refreshes tokens and
 * retries once on an authorization failure, and most failures on either path are logged and give
 * an empty string.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Windows;
using ManagedCommon.Utils;
using ManagedCommon.Utils.Tracing;
using Intuit.IntuitSyncManager.SyncManagerServiceCommonTypes;
using OAuthCredentials = Intuit.IntuitSyncManager.SyncManagerServiceCommonTypes.OAuthCredentials;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using IPPLogin.Utils.IDSBridge;
using System.Web.Script.Serialization;
using System.Net.NetworkInformation;
using System.Collections.Generic;
using SetUp.QIM;
using ROAHelper;
using ROAHelper.Model;
using ROAHelper.Utils;
using SetUp;
using System.Web;
using IPPLogin.Utils.Hydration;

namespace IPPLogin.Utils.Hydration
{
    /// <summary>
    /// Data contract for the OAuth2 path's response body; the JSON key "hydrationURL" is bound to
    /// URL by DataMember, so the C# property name does not matter.
    /// </summary>
    [DataContract]
    class HydrationURL
    {
        [DataMember(Name = "hydrationURL")]
        public string URL { get; set; }
    }

    public class Hydration
    {
        private static string _xoauth_opaque_token = "xoauth_opaque_token";
        private static string _xoauth_license_number = "xoauth_license_number";

        public static string _https = "https";
        public static int _httpStatusOK = 200;
        public static int _httpStatusFoundrorRedirect = 302;

        /// <summary>
        /// Target type for JavaScriptSerializer in the OAuth1 path, which matches the JSON key to
        /// this field by its name.
        /// </summary>
        struct tokenString
        {
            public string hydrationURL;
        }

        /// <summary>
        /// Returns an empty string when the target is not https, no credentials exist, the status
        /// is neither 200 nor 302, or anything throws; the error is only traced, never rethrown.
        /// </summary>
        public static string GetHydrationURLFromIAM(string targetURL)
        {
            string result = string.Empty;
            if (!IsHttps(targetURL))
                return result;
            OAuthBase oAuth = new OAuthBase();

            OAuthCredentials oAuthToken;
            if (!Hydration.GetoAuthToken(out oAuthToken))
            {
                return result;
            }

            string IAMHydrationserver = GetIAMServerUrl();

            try
            {
                string encoded_target_url = "target_url=" + oAuth.UrlEncode(targetURL);
                string signedHydrationURL = string.Format("{0}?{1}", IAMHydrationserver, encoded_target_url);

                string authorizationHeader = OAuthBase.GetOAuthHeader(new Uri(signedHydrationURL), "GET", oAuthToken.ConsumerKey, oAuthToken.ConsumerKeySecret, oAuthToken.AccessKey, oAuthToken.AccessKeySecret);

                Dictionary<string, string> additionalHttpHeaders = new Dictionary<string, string>();
                // The opaque-token header carries the current IAM user and the license-number
                // header carries the product license, both sent alongside the signed request.
                additionalHttpHeaders.Add(_xoauth_opaque_token, SetUp.QIM.QBIdentityManager.Instance.GetCurrentIAMUser());
                additionalHttpHeaders.Add(_xoauth_license_number, SetUp.Utils.FEATURESBRIDGE.GetLicenseNumber());

                SetUp.Utils.OAuthWebRequestProcessor requestProcessor = new SetUp.Utils.OAuthWebRequestProcessor(oAuthToken);

                // Starts as Unauthorized so that a call which never updates the status by ref does
                // not pass the success check below.
                HttpStatusCode retVal = HttpStatusCode.Unauthorized;
                string outputJSONResult = requestProcessor.SendWebRequest(signedHydrationURL, "GET", string.Empty, additionalHttpHeaders, ref retVal);

                // Both 200 and 302 count as success, and in either case the response body is
                // parsed as JSON.
                if (_httpStatusOK == Convert.ToInt32(retVal) || _httpStatusFoundrorRedirect == Convert.ToInt32(retVal))
                {
                    JavaScriptSerializer serializer = new JavaScriptSerializer();
                    result = serializer.Deserialize<tokenString>(outputJSONResult).hydrationURL;
                }
            }
            catch (WebException wex)
            {
                TraceMessage.Error(wex.ToString());
                // wex.Response can be null when no HTTP response arrived, for example on a
                // connection failure, so the status is logged only when a response exists.
                HttpWebResponse errorResponse = (HttpWebResponse)wex.Response;
                if (errorResponse != null)
                {
                    TraceMessage.Error(string.Format("Status = {0} : Message = {1}", errorResponse.StatusCode, errorResponse.StatusDescription));
                }
            }
            catch (Exception ex)
            {
                TraceMessage.Error(ex.ToString());
            }
            return result;
        }

        /// <summary>
        /// This method checks whether if the URL is a https or not
        /// </summary>
        /// <param name="url">Input URL</param>
        /// <returns>true for https url and false otherwise</returns>
        private static bool IsHttps(string url)
        {
            int colonIndex = url.IndexOf(':');
            if (colonIndex < 0 || url.Substring(0, colonIndex).ToLower() != _https)
                return false;
            return true;
        }

        private static string PostRequestAndGetResponse(Uri uri, string oAuthHeader)
        {
            string responseFromServer = string.Empty;
            HttpWebRequest request = WebRequest.Create(uri) as HttpWebRequest;

            request.ContentType = "*/*";
            request.Headers.Add(HttpRequestHeader.Authorization, oAuthHeader);
            request.Method = "GET";

            using (WebResponse response = request.GetResponse())
            {
                using (StreamReader sr = new StreamReader(response.GetResponseStream()))
                {
                    responseFromServer = sr.ReadToEnd();
                }
            }
            return responseFromServer;
        }

        /// <summary>
        /// This method is used to obtain the OAuth token of the currently signed-in user.
        /// </summary>
        /// <param name="oAuthToken">OAuth token</param>
        public static bool GetoAuthToken(out OAuthCredentials oAuthToken)
        {
            bool retVal = false;
            oAuthToken = null;
            try
            {
                if (QBIdentityManager.Instance.GetOauthTokens() != null)
                {
                    oAuthToken = QBIdentityManager.Instance.GetOauthTokens();
                    retVal = true;
                }
            }
            catch (Exception)
            {
                retVal = false;
            }
            return retVal;
        }

        /// <summary>
        /// This function is used to retreive the Server URL that is configured for the AppType
        /// </summary>
        /// <returns></returns>
        private static string GetIAMServerUrl()
        {
            // Default endpoint, used unless the environment supplies a non-empty value for the
            // "IAMHydration" key.
            string IAMHydrationserver = "https://accounts.platform.example/v1/hydration/current/hydrationurl";

            try
            {
                ManagedCommon.QBEnvironment.QBEnvironment qbEnv = ManagedCommon.QBEnvironment.QBEnvironment.CreateQBEnvironment();
                if (qbEnv != null)
                {
                    string apiBaseUrl = qbEnv.ReadBaseURLForKey("IAMHydration");
                    if (!String.IsNullOrEmpty(apiBaseUrl))
                    {
                        IAMHydrationserver = apiBaseUrl;
                    }
                }
            }
            catch (Exception ex)
            {
                TraceMessage.Error(ex.ToString());
            }

            return IAMHydrationserver;
        }

        /// <summary>
        /// Copies the given authorization headers into a new WebClient; the caller owns it and must
        /// dispose it.
        /// </summary>
        public static WebClient CreateAuthorizedRequest (WebHeaderCollection authorizationHeaders)
        {
            WebClient webClient = new WebClient
            {
                Headers = { authorizationHeaders }
            };

            // A new GUID is generated per client, so each request, including a retry, carries a
            // different value in this header.
            webClient.Headers["intuit_tid"] = Guid.NewGuid().ToString();

            return webClient;
        }

        private static bool isAuthorizationFailure(WebException wex)
        {
            try
            {
                // Exact type comparison: only a response whose runtime type is HttpWebResponse is
                // inspected.
                if (wex.Response.GetType().Equals(typeof(HttpWebResponse)))
                {
                    HttpWebResponse resp = (HttpWebResponse)wex.Response;
                    // 401, 402, 403 and the numeric status 499 are treated as authorization
                    // failures that justify a token refresh.
                    if (resp.StatusCode == HttpStatusCode.Unauthorized ||
                        resp.StatusCode == HttpStatusCode.PaymentRequired ||
                        resp.StatusCode == HttpStatusCode.Forbidden ||
                        resp.StatusCode == (HttpStatusCode)499
                       )
                    {
                        return true;
                    }
                }
            }
            catch (System.Exception)
            {
                // wex.Response is not available when there is a connection error.
            }

            return false;
        }

        /// <summary>
        /// Refreshes the web session synchronously; any exception is logged as a warning and
        /// reported as false so the caller does not retry.
        /// </summary>
        private static bool doRefreshAuthTokens(IUSOptions opts)
        {
            try
            {
                IUSHelper.RefreshWebSessionSync(opts);
                return true;
            }
            catch (Exception exc)
            {
                TraceMessage.Warning("Exception in doRefreshAuthTokens. " + exc.ToString());
            }

            return false;
        }

        /// <summary>
        /// Sends a URL that is to be hydrated (such as for user signin) to IDS and returns a 
        /// customized URL that must be used to hydrate the associated web page.  For example,
        /// the customized redirect url will cause the browser to automatically select the account,
        /// and then provide seamless, login-less access to the web customer experiences.
        /// </summary>
        /// <param name="targetURL">URL to be used to hydrate a web page</param>
        /// <returns>url to be used to hydrate a user controlled web browser (which could be
        /// targetURL)</returns>
        public static string GetHydrationURLFromIAMOAuth2(string targetURL)
        {
            // Starts at depth 0, so at most two requests are made: the first, and one retry after
            // a successful refresh.
            return GetHydrationURLFromIAMOAuth2Internal(targetURL, 0);
        }

        /// <summary>
        /// Internal method to GetHydrationURLFromIAMOAuth2.  Call GetHydrationURLFromIAMOAuth2
        /// externally.
        /// </summary>
        /// <param name="targetURL">URL to be used to hydrate a web page</param>
        /// <param name="callDepth">Nested call count</param>
        /// <returns>url to be used to hydrate a user controlled web browser (which could be
        /// targetURL)</returns>
        private static string GetHydrationURLFromIAMOAuth2Internal(string targetURL, int callDepth)
        {
            string hydrationURL = string.Empty;
            
            /* Prevent an infinite recursion loop because of unexpected errors. */
            if (2 <= callDepth)
            {
                return hydrationURL;
            }

            try
            {
                if (!IsHttps(targetURL))
                    return hydrationURL;

                string IAMHydrationserver = GetIAMServerUrl();

                // Options name the current IAM user; the same options object is reused if the
                // tokens have to be refreshed.
                IUSOptions opts = new IUSOptions(QBIdentityManager.Instance.GetCurrentIAMUser(), false, null);
                WebHeaderCollection authorizationHeaders = IUSHelper.GetOAuth2Header(opts);
                // No headers means there is no usable session, so the empty result is returned
                // without any network call.
                if (null == authorizationHeaders)
                {
                    return hydrationURL;
                }

                string encoded_target_url = "target_url=" + HttpUtility.UrlEncode(targetURL);
                string signedHydrationURL = string.Format("{0}?{1}", IAMHydrationserver, encoded_target_url);

                Uri hydrationUri = new Uri(signedHydrationURL);

                byte[] data = null;
                using (WebClient webClient = CreateAuthorizedRequest(authorizationHeaders))
                {
                    try
                    {
                        data = webClient.DownloadData(signedHydrationURL);
                    }
                    catch (WebException wex)
                    {
                        // Retries only when the status marks an authorization failure and the
                        // refresh succeeds; the retry's result, empty or null, becomes this call's
                        // result.
                        if (isAuthorizationFailure(wex) && doRefreshAuthTokens(opts))
                        {
                            /* Authentication tokens were refreshed successfully.  Try again. */
                            return GetHydrationURLFromIAMOAuth2Internal(targetURL, callDepth + 1);
                        }

                        // Other web errors, and failed refreshes, return null rather than an empty
                        // string, so callers of this path must handle both.
                        return null;
                    }
                    catch (Exception exc)
                    {
                        TraceMessage.Error(exc.ToString());
                        return null;
                    }

                    // Both checks run on the headers and body of the successful response before
                    // parsing; anything they throw is caught by the outer handler, so the result
                    // stays empty.
                    HttpUtilities.ValidateResponseContentTypeIsJsonUtf8(webClient.ResponseHeaders);
                    HttpUtilities.ValidateResponseContent(webClient.ResponseHeaders, data);
                }

                DataContractJsonSerializer ser = new DataContractJsonSerializer(typeof(HydrationURL));
                try
                {
                    using (MemoryStream stream = new MemoryStream(data))
                    {
                        hydrationURL = ((HydrationURL)ser.ReadObject(stream)).URL;
                    }
                }
                catch (Exception exc)
                {
                    // A parse failure is wrapped with the raw body decoded as UTF-8, but the outer
                    // catch below only traces it, so the method still returns an empty string.
                    throw NetworkException.CreateUnexpectedContentException(
                        Encoding.UTF8.GetString(data), exc);
                }
            }
            catch (Exception ex)
            {
                TraceMessage.Error(ex.ToString());
            }

            // Holds the parsed URL on success, or the empty string from the start when any earlier
            // step threw.
            return hydrationURL;
        }
    }
}
