// Stand-in for ManagedCommon's OAuthBase (OAuth 1.0a helper of the host program), built on the
// DevDefined.OAuth stand-in's signer.
using System;
using DevDefined.OAuth.Consumer;
using DevDefined.OAuth.Framework;

namespace ManagedCommon.Utils
{
    public class OAuthBase
    {
        /// <summary>RFC 3986 percent-encoding, e.g. "a b/c" gives "a%20b%2Fc".</summary>
        public string UrlEncode(string value)
        {
            return OAuthSigner.Encode(value);
        }

        /// <summary>The Authorization header value for an HMAC-SHA1 signed request; query pairs of url are signed.</summary>
        public static string GetOAuthHeader(Uri url, string method, string consumerKey, string consumerSecret, string token, string tokenSecret)
        {
            var consumer = new OAuthConsumerContext
            {
                ConsumerKey = consumerKey,
                ConsumerSecret = consumerSecret,
                SignatureMethod = "HMAC-SHA1",
                UseHeaderForOAuthParameters = true
            };
            var session = new OAuthSession(consumer, null, null, null);
            session.AccessToken = new TokenBase { Token = token, ConsumerKey = consumerKey, TokenSecret = tokenSecret };
            return session.Request().ForMethod(method).ForUri(url).SignWithToken().Context.GenerateOAuthParametersForHeader();
        }
    }
}
