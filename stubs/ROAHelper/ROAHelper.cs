// Plain stand-in for the sign-in widget library (ROAHelper) and the sign-in service behind it: it
// signs the options' user in without UI by asking the sign-in service under SERVICES_URL
// (oauth2/signin), keeps one OAuth 2 token per user, and hands the credentials to the caller.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Net;
using System.Web;
using System.Windows.Controls;
using HostStubs;
using IUSWrapper;
using ROAHelper.Model;
using ROAHelper.Utils;

namespace ROAHelper
{
    /// <summary>Values from SUCCESS on count as a good sign-in.</summary>
    public enum IUSStatusCode
    {
        LoginRefreshError,
        SUCCESS,
        OPERATION_COMPLETE,
        OKForWidget
    }

    public static class IUSWPFWidgetAPI
    {
        /// <summary>Signs the options' user in and returns the callback's status for the credentials.</summary>
        public static IUSStatusCode ExecuteIUSWorkflowWindow(IUSOptions options, IUSHelper.DelegateLoginSuccessful callback)
        {
            OAuthCredentials creds = IUSHelper.SignIn(options);
            return creds == null ? IUSStatusCode.LoginRefreshError : callback(null, creds);
        }
    }
}

namespace ROAHelper.Model
{
    public enum OfferingID
    {
    }

    public class IUSOptions
    {
        public IUSOptions(string userId, bool userIdReadOnly = false, object owner = null)
        {
            UserId = userId;
            UserIdReadOnly = userIdReadOnly;
        }

        public string UserId { get; private set; }
        public bool UserIdReadOnly { get; private set; }
        public bool ShowSignupLink { get; set; }
        public bool OpenSignUpURL { get; set; }
        public string FlowString { get; set; }
        public OfferingID OfferingId { get; set; }
        public Action CallbackForNoRetryAction { get; set; }
    }

    public class OAuthCredentials
    {
        public string AccessKey { get; set; }
        public string AccessKeySecret { get; set; }
        public string ConsumerKey { get; set; }
        public string ConsumerKeySecret { get; set; }
        public string Email { get; set; }
        public string FName { get; set; }
        public string LName { get; set; }
        public string AuthId { get; set; }
    }
}

namespace ROAHelper.Utils
{
    public enum IUSWidgetState
    {
        Initializing,
        Loading,
        Ready,
        Cancel
    }

    public enum RealmUserExecutionStatus
    {
        NotConfiguredSuccessfully
    }

    /// <summary>The host's admin check (state key IsAdminUser).</summary>
    public static class ProxyToQb
    {
        public static bool IsAdminUser()
        {
            return HostState.GetBool("IsAdminUser");
        }
    }

    /// <summary>The token switches (state keys "dce.&lt;member&gt;", off when absent).</summary>
    public static class TokenAndUserInfoMngt
    {
        public static bool IsSaveToDBFromLoginOffFromDCE()
        {
            return HostState.GetBool("dce.IsSaveToDBFromLoginOffFromDCE");
        }
    }

    public static class IUSHelper
    {
        public delegate IUSStatusCode DelegateLoginSuccessful(object sender, OAuthCredentials creds);

        private static readonly Dictionary<string, string> tokens = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>The bearer header of a signed-in user, null for anyone else.</summary>
        public static OAuth2Header GetOAuth2Header(IUSOptions options)
        {
            string token;
            lock (tokens)
            {
                if (options.UserId == null || !tokens.TryGetValue(options.UserId, out token))
                    return null;
            }
            var header = new OAuth2Header();
            header[HttpRequestHeader.Authorization] = "Bearer " + token;
            return header;
        }

        /// <summary>Replaces the user's token with a new one; throws when the service refuses.</summary>
        public static void RefreshWebSessionSync(IUSOptions options)
        {
            string token;
            lock (tokens)
            {
                if (options.UserId == null || !tokens.TryGetValue(options.UserId, out token))
                    throw new InvalidOperationException("No session for " + options.UserId);
            }
            NameValueCollection answer = Post("oauth2/refresh", "access_token", token);
            lock (tokens)
                tokens[options.UserId] = answer["access_token"];
        }

        public static void SignOut(IUSOptions options)
        {
            lock (tokens)
            {
                if (options.UserId != null)
                    tokens.Remove(options.UserId);
            }
        }

        /// <summary>Signs the user in with the sign-in service; null when it refuses.</summary>
        internal static OAuthCredentials SignIn(IUSOptions options)
        {
            NameValueCollection answer;
            try
            {
                answer = Post("oauth2/signin", "username", options.UserId ?? "");
            }
            catch (WebException)
            {
                return null;
            }
            lock (tokens)
                tokens[answer["email"]] = answer["access_token"];
            return new OAuthCredentials
            {
                AccessKey = answer["oauth_token"],
                AccessKeySecret = answer["oauth_token_secret"],
                ConsumerKey = answer["oauth_consumer_key"],
                ConsumerKeySecret = answer["oauth_consumer_secret"],
                Email = answer["email"],
                FName = answer["first_name"],
                LName = answer["last_name"],
                AuthId = answer["auth_id"]
            };
        }

        private static NameValueCollection Post(string path, string name, string value)
        {
            using (var client = new WebClient())
            {
                byte[] body = client.UploadValues(HostState.ServicesUrl + path, new NameValueCollection { { name, value } });
                return HttpUtility.ParseQueryString(System.Text.Encoding.UTF8.GetString(body));
            }
        }
    }
}

namespace ROAHelper.View
{
    /// <summary>Plain WPF stand-in of the sign-in widget: LoadIUSWidget signs the options' user in.</summary>
    public class IUSWPFUserControl : UserControl, IDisposable
    {
        public IUSHelper.DelegateLoginSuccessful _cb;

        public IUSOptions IUSOptions { get; set; }
        public IUSWidgetState IUSState { get; set; }
        public WebBrowser EmbBrowser { get; private set; }
        public CefSharp.Wpf.ChromiumWebBrowser EmbBrowserCef { get; private set; }

        public void LoadIUSWidget()
        {
            IUSState = IUSWidgetState.Loading;
            OAuthCredentials creds = IUSHelper.SignIn(IUSOptions);
            IUSState = IUSWidgetState.Ready;
            if (creds != null && _cb != null)
                _cb(this, creds);
            else if (creds == null && IUSOptions.CallbackForNoRetryAction != null)
                IUSOptions.CallbackForNoRetryAction();
        }

        public void Dispose()
        {
            _cb = null;
        }
    }
}
