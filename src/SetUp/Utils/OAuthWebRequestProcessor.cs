using System;
using System.IO;
using System.Net;
using System.Web;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;

using DevDefined.OAuth.Consumer;
using DevDefined.OAuth.Framework;

using Intuit.IntuitSyncManager.SyncManagerServiceCommonTypes;
using OAuthCredentials = Intuit.IntuitSyncManager.SyncManagerServiceCommonTypes.OAuthCredentials;

using System.Threading;
using ROAHelper.Model;
using ROAHelper.Utils;


namespace SetUp.Utils
{
    /// <summary>
    /// Sends signed HTTP requests to online services, either with the OAuth 1.0a keys in
    /// Credentials or with the OAuth 2 header of the current signed-in user.
    /// </summary>
    public class OAuthWebRequestProcessor
    {
        public OAuthWebRequestProcessor(OAuthCredentials credentials)
        {
            Credentials = credentials;
        }

        /// <summary>
        /// Read on every OAuth 1.0a call, so replacing it changes the keys the next request is
        /// signed with.
        /// </summary>
        public OAuthCredentials Credentials { get; set; }

        /// <summary>
        /// Signs with OAuth 1.0a HMAC-SHA1 and returns the response body. For GET, sData is a query
        /// string added to sUrl. For any other verb it goes as form parameters and the request is
        /// signed with that verb. sMethod and sData must not be null, and errors propagate to the
        /// caller.
        /// </summary>
        public String SendWebRequest(string sUrl, string sMethod, string sData)
        {
            var responseData = String.Empty;

            {
                try
                {
                    var consumerContext = new OAuthConsumerContext
                    {
                        ConsumerKey = Credentials.ConsumerKey,
                        ConsumerSecret = Credentials.ConsumerKeySecret,
                        SignatureMethod = "HMAC-SHA1"
                    };

                    var session = new OAuthSession(consumerContext, m_UrlRequestToken, m_UrlAuthorizeRequest, m_Url_AccessToken);
                    session.AccessToken = new TokenBase
                    {
                        Token = Credentials.AccessKey,
                        ConsumerKey = session.ConsumerContext.ConsumerKey,
                        TokenSecret = Credentials.AccessKeySecret
                    };

                    // OAuth parameters travel in the Authorization header, not in the query string
                    // or the body.
                    session.ConsumerContext.UseHeaderForOAuthParameters = true;
                    var consumerRequest = session.Request();
                    consumerRequest.Context.Nonce = Guid.NewGuid().ToString();

                    // To support querystring parameters, we need to pass it as part of the URL and signal via the method
                    if (sMethod.ToUpperInvariant() == GET)
                    {
                        // The query pairs become part of the signed URI. For example, sData
                        // "a=1&b=2" is appended after "?", and an empty sData leaves sUrl
                        // unchanged.
                        var request = new Uri(sData.Length > 0 ? sUrl + "?" + sData : sUrl);
                        consumerRequest = session.Request().ForMethod(GET).ForUri(request);
                    }
                    else // POST or another verb
                    {
                        var request = new Uri(sUrl);
                        // To protect any embedded QuickBooks Account ID contained in the POST back data, we need to handled it as a OAuth 1.0a form parameter.
                        if (sData.Length > 0)
                        {
                            // Form parameters enter the HMAC-SHA1 signature base string, so the
                            // body pairs are covered by the signature.
                            var postBackData = ConvertQueryStringToDictionary(sData);
                            consumerRequest = session.WithFormParameters(postBackData).Request().ForMethod(sMethod).ForUri(request);
                        }
                        else
                        {
                            consumerRequest = session.Request().ForMethod(sMethod).ForUri(request);
                        }
                    }
                    // Signing uses the access token and secret set on the session above.
                    consumerRequest = consumerRequest.SignWithToken();

                    // ToWebRequest belongs to the concrete ConsumerRequest, not to
                    // IConsumerRequest, so any other implementation is rejected here.
                    if (!(consumerRequest is ConsumerRequest))
                        throw new Exception("Error: IConsumerRequest instance not found to be ConsumerRequest type.");

                    var webRequest = (consumerRequest as ConsumerRequest).ToWebRequest();

                    // The caller's verb is applied as given, the same verb the request was signed with.
                    webRequest.Method = sMethod;

                    if (webRequest != null)
                    {
                        using (var response = webRequest.GetResponse())
                        using (var responseStream = new StreamReader(response.GetResponseStream()))
                        {
                            responseData = responseStream.ReadToEnd();
                        }
                    }
                    else
                        throw new Exception("Error: Could not convert to web request.");
                }
                catch (Exception)
                {
                    // Allow the error to propagate; wrapping and rethrowing removes any stack trace.
                    throw;
                }
            }

            return responseData;
        }

        /// <summary>
        /// Copies the given authorization headers into a new WebClient and adds a new intuit_tid
        /// GUID, so each client carries its own transaction id. The caller disposes the returned
        /// client.
        /// </summary>
        public static WebClient CreateAuthorizedRequest(WebHeaderCollection authorizationHeaders)
        {
            var webClient = new WebClient { Headers = { authorizationHeaders } };
            webClient.Headers["intuit_tid"] = Guid.NewGuid().ToString();
            return webClient;
        }

        /// <summary>
        /// Writes sData as a form-encoded body for any verb but GET, whose sData is in the URL.
        /// </summary>
        private static void WriteFormBody(HttpWebRequest webRequest, string sData)
        {
            if (webRequest.Method.ToUpperInvariant() != GET && sData.Length > 0)
            {
                webRequest.ContentType = "application/x-www-form-urlencoded";
                using (var sw = new StreamWriter(webRequest.GetRequestStream()))
                {
                    sw.Write(sData);
                }
            }
        }

        /// <summary>
        /// OAuth 2 variant. It returns an empty string when the current user has no OAuth 2 header.
        /// sData goes as in SendWebRequest: a query string for GET, a form-encoded body otherwise.
        /// Errors propagate, and leave responseStatusCode as the caller passed it.
        /// </summary>
        public String SendWebRequestOAuth2(string sUrl, string sMethod, string sData, ref HttpStatusCode responseStatusCode, bool isHttpResponseNeeded, Dictionary<string, string> headers)
        {
            var responseData = String.Empty;
            try
            {
                // The header is fetched for the current IAM user on every call, so a change of
                // user applies to the next request.
                var hdrs = IUSHelper.GetOAuth2Header(new IUSOptions(QIM.QBIdentityManager.Instance.GetCurrentIAMUser()));
                if (hdrs == null)
                    return responseData;
                // Generate OAuth 2 Request header
                using var client = CreateAuthorizedRequest(hdrs);
                // headers must not be null. Add appends to an existing header of the same name
                // instead of replacing it.
                foreach(KeyValuePair<string, string> entry in headers)
                {
                    client.Headers.Add(entry.Key, entry.Value); 
                }

                HttpWebRequest webRequest = WebRequest.Create(sMethod.ToUpperInvariant() == GET && sData.Length > 0 ? sUrl + "?" + sData : sUrl) as HttpWebRequest;
                if (webRequest != null)
                {
                    webRequest.Method = sMethod;
                    webRequest.Headers.Add(client.Headers);
                    WriteFormBody(webRequest, sData);
                    using (var response = (HttpWebResponse)webRequest.GetResponse())
                    using (var responseStream = new StreamReader(response.GetResponseStream()))
                    {
                        // This is only reached when a response arrives. GetResponse throws
                        // WebException for 4xx and 5xx statuses, so in those cases the caller's
                        // value stays unchanged.
                        responseStatusCode = response.StatusCode;
                        responseData = responseStream.ReadToEnd();
                    }
                }
                else
                    throw new Exception("Error: Could not convert to web request.");
            }
            catch (Exception)
            {
                // Allow the error to propagate; wrapping and rethrowing removes any stack trace.
                throw;
            }
            return responseData;
        }

        /// <summary>
        /// Same OAuth 2 request with a timeout, without the caller's headers. Exceptions propagate.
        /// It returns an empty string when no OAuth 2 header is available.
        /// </summary>
        public String SendWebRequestOAuth2(string sUrl, string sMethod, string sData, int sRequestTimeOut)
        {
            var responseData = String.Empty;
            var hdrs = IUSHelper.GetOAuth2Header(new IUSOptions(QIM.QBIdentityManager.Instance.GetCurrentIAMUser()));
            if (hdrs == null)
                return responseData;
            HttpWebRequest webRequest = WebRequest.Create(sMethod.ToUpperInvariant() == GET && sData.Length > 0 ? sUrl + "?" + sData : sUrl) as HttpWebRequest;
            if (webRequest != null)
            {
                webRequest.Method = sMethod;
                // Timeout is in milliseconds and defaults to 100000 (100 s). For example, 300000
                // allows five minutes.
                webRequest.Timeout = sRequestTimeOut;// For Primes call need to increase this Request Timeout attribute to more mins by passing sRequestTimeOut > default value.
                webRequest.Headers.Add(hdrs);
                WriteFormBody(webRequest, sData);
                using (var response = webRequest.GetResponse())
                using (var responseStream = new StreamReader(response.GetResponseStream()))
                {
                    responseData = responseStream.ReadToEnd();
                }
            }
            else
                throw new Exception("Error: Could not convert to web request.");
            return responseData;
        }

        /// <summary>
        /// Same as the first SendWebRequest, with sRequestTimeOut in milliseconds applied to the
        /// web request.
        /// </summary>
        public String SendWebRequest(String sUrl, String sMethod, String sData, int sRequestTimeOut)
        {
            var responseData = String.Empty;

            {
                try
                {
                    var consumerContext = new OAuthConsumerContext
                    {
                        ConsumerKey = Credentials.ConsumerKey,
                        ConsumerSecret = Credentials.ConsumerKeySecret,
                        SignatureMethod = "HMAC-SHA1"
                    };

                    var session = new OAuthSession(consumerContext, m_UrlRequestToken, m_UrlAuthorizeRequest, m_Url_AccessToken);
                    session.AccessToken = new TokenBase
                    {
                        Token = Credentials.AccessKey,
                        ConsumerKey = session.ConsumerContext.ConsumerKey,
                        TokenSecret = Credentials.AccessKeySecret
                    };

                    session.ConsumerContext.UseHeaderForOAuthParameters = true;
                    var consumerRequest = session.Request();
                    consumerRequest.Context.Nonce = Guid.NewGuid().ToString();

                    // To support querystring parameters, we need to pass it as part of the URL and signal via the method
                    if (sMethod.ToUpperInvariant() == GET)
                    {
                        var request = new Uri(sData.Length > 0 ? sUrl + "?" + sData : sUrl);
                        consumerRequest = session.Request().ForMethod(GET).ForUri(request);
                    }
                    else // POST or another verb
                    {
                        var request = new Uri(sUrl);
                        // To protect any embedded QuickBooks Account ID contained in the POST back data, we need to handled it as a OAuth 1.0a form parameter.
                        if (sData.Length > 0)
                        {
                            var postBackData = ConvertQueryStringToDictionary(sData);
                            consumerRequest = session.WithFormParameters(postBackData).Request().ForMethod(sMethod).ForUri(request);
                        }
                        else
                        {
                            consumerRequest = session.Request().ForMethod(sMethod).ForUri(request);
                        }
                    }
                    consumerRequest = consumerRequest.SignWithToken();

                    if (!(consumerRequest is ConsumerRequest))
                        throw new Exception("Error: IConsumerRequest instance not found to be ConsumerRequest type.");

                    var webRequest = (consumerRequest as ConsumerRequest).ToWebRequest();

                    webRequest.Method = sMethod;
                    webRequest.Timeout = sRequestTimeOut;// For Primes call need to increase this Request Timeout attribute to more mins by passing sRequestTimeOut > default value.

                    if (webRequest != null)
                    {
                        using (var response = webRequest.GetResponse())
                        using (var responseStream = new StreamReader(response.GetResponseStream()))
                        {
                            responseData = responseStream.ReadToEnd();
                        }
                    }
                    else
                        throw new Exception("Error: Could not convert to web request.");
                }
                catch (Exception)
                {
                    // Allow the error to propagate; wrapping and rethrowing removes any stack trace.
                    throw;
                }
            }

            return responseData;
        }

        public String SendWebRequest(string sUrl, string sMethod, string sData, Dictionary<string, string> headers)
        {
            var responseStatusCode = HttpStatusCode.Unauthorized;
            // Goes through the OAuth 2 path. The status code starts as Unauthorized and is
            // discarded.
            return SendRequest(sUrl, sMethod, sData, headers, ref responseStatusCode, false);
        }

        public String SendWebRequest(string sUrl, string sMethod, string sData, Dictionary<string, string> headers, ref HttpStatusCode responseStatusCode)
        {
            // responseStatusCode is written back only when a response arrives; errors propagate.
            return SendRequest(sUrl, sMethod, sData, headers, ref responseStatusCode, true);
        }

        private String SendRequest(string sUrl, string sMethod, string sData, Dictionary<string, string> headers, ref HttpStatusCode responseStatusCode, bool isHttpResponseNeeded)
        {
            return SendWebRequestOAuth2(sUrl, sMethod, sData, ref responseStatusCode, isHttpResponseNeeded, headers);
        }

        /// <summary>
        /// OAuth 1.0a POST with an XML body. A body that is not form-encoded is not part of the
        /// signature base string, so only the URL and the OAuth parameters are signed.
        /// </summary>
        public String PostWebRequestForXmlContentType(string sUrl, string sData)
        {
            var responseData = String.Empty;

            try
            {
                var consumerContext = new OAuthConsumerContext
                {
                    ConsumerKey = Credentials.ConsumerKey,
                    ConsumerSecret = Credentials.ConsumerKeySecret,
                    SignatureMethod = "HMAC-SHA1"
                };

                var session = new OAuthSession(consumerContext, m_UrlRequestToken, m_UrlAuthorizeRequest, m_Url_AccessToken);
                session.AccessToken = new TokenBase
                {
                    Token = Credentials.AccessKey,
                    ConsumerKey = session.ConsumerContext.ConsumerKey,
                    TokenSecret = Credentials.AccessKeySecret
                };

                session.ConsumerContext.UseHeaderForOAuthParameters = true;
                var consumerRequest = session.Request();
                consumerRequest.Context.Nonce = Guid.NewGuid().ToString();

                var request = new Uri(sUrl);
                var consumerRequestWithSignWithToken = consumerRequest.ForMethod(POST).ForUri(request).SignWithToken();
                // Turns the signed context into an Authorization header value so it can go on a
                // plain HttpWebRequest.
                string authorizationHeader = consumerRequestWithSignWithToken.Context.GenerateOAuthParametersForHeader();

                var webRequest = System.Net.WebRequest.Create(request) as HttpWebRequest;
                // Method and ContentType must be set before GetRequestStream, because the headers
                // are fixed once the body starts.
                webRequest.Method = POST;
                webRequest.ContentType = "text/xml";
                webRequest.Headers.Add("Authorization", authorizationHeader);

                // Get the request stream and write the post data to it.
                using (var newStream = webRequest.GetRequestStream())
                {
                    // Disposing the writer flushes and closes the request stream before
                    // GetResponse. The text is written as UTF-8 without a BOM, the StreamWriter
                    // default.
                    using (var sw = new StreamWriter(newStream))
                    {
                        sw.Write(sData);
                    }
                }
                using (var response = (HttpWebResponse)webRequest.GetResponse())
                using (var responseStream = new StreamReader(response.GetResponseStream()))
                {
                    responseData = responseStream.ReadToEnd();
                }
            }
            catch (Exception)
            {
                // Allow the error to propagate; wrapping and rethrowing removes any stack trace.
                throw;
            }

            return responseData;
        }

        /// <summary>
        /// OAuth 2 POST with an XML body. It returns an empty string when no OAuth 2 header is
        /// available, and errors propagate. headers must not be null.
        /// </summary>
        public String PostWebRequestForXmlContentTypeOAuth2(string sUrl, string sData, Dictionary<string, string> headers)
        {
            var responseData = String.Empty;
            try
            {

                var hdrs = IUSHelper.GetOAuth2Header(new IUSOptions(QIM.QBIdentityManager.Instance.GetCurrentIAMUser()));
                if (hdrs == null)
                    return responseData;
                {
                    var webRequest = (HttpWebRequest)WebRequest.Create(sUrl);
                    webRequest.Method = POST;
                    webRequest.ContentType = "text/xml";

                    webRequest.Headers.Add(hdrs);
                    foreach (KeyValuePair<string, string> entry in headers)
                    {
                        webRequest.Headers.Add(entry.Key, entry.Value);
                    }

                    // Get the request stream and write the post data to it.
                    using (var newStream = webRequest.GetRequestStream())
                    {
                        using (var sw = new StreamWriter(newStream))
                        {
                            sw.Write(sData);
                        }
                    }
                    using (var response = (HttpWebResponse)webRequest.GetResponse())
                    using (var responseStream = new StreamReader(response.GetResponseStream()))
                    {
                        responseData = responseStream.ReadToEnd();
                    }
                }
            }
            catch (Exception)
            {
                // Allow the error to propagate; wrapping and rethrowing removes any stack trace.
                throw;
            }
            return responseData;
        }

        public String PostWebRequestForXmlContentType(string sUrl, string sData, Dictionary<string, string> headers)
        {
            // Always uses the OAuth 2 path.
            return PostWebRequestForXmlContentTypeOAuth2(sUrl, sData, headers);
        }

        /// <summary>
        /// Parses a URL-encoded query string into a dictionary; null or empty input gives an empty
        /// dictionary. Values are URL-decoded and repeated keys are joined with commas, so
        /// "a=1&amp;a=2&amp;b=x%20y" gives a "1,2" and b "x y". A bare value without "=" gets a
        /// null key, which Add rejects with ArgumentNullException.
        /// </summary>
        private Dictionary<string, string> ConvertQueryStringToDictionary(string sQueryString)
        {
            var _dict = new Dictionary<string, string>();

            if (sQueryString != null && sQueryString.Length > 0)
            {
                NameValueCollection _nvColl = HttpUtility.ParseQueryString(sQueryString);

                if (_nvColl != null && _nvColl.Count > 0)
                {
                    for (int i = 0; i < _nvColl.Count; i++)
                    {
                        _dict.Add(_nvColl.Keys[i], _nvColl[i]);
                    }
                }
            }

            return _dict;
        }

        // Accepts a server certificate only when it passed the standard validation.
        private static bool ValidateRemoteCertificate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors policyErrors)
        {
            return policyErrors == SslPolicyErrors.None;
        }

        // HTTP Verbs
        private const string POST = "POST";
        private const string GET = "GET";

        // OAuth1 endpoints
        private String m_UrlRequestToken = "https://oauth.example/oauth/v1/get_request_token";
        private String m_UrlAuthorizeRequest = "https://auth.example/AuthMgr/Authorize";
        private String m_Url_AccessToken = "https://oauth.example/oauth/v1/get_access_token";
    }
}
