// Stand-in for the DevDefined.OAuth library (OAuth 1.0a consumer): only the members SetUp calls,
// signing with HMAC-SHA1 as in RFC 5849. OAuthSigner is shared with the local service stand-in.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using DevDefined.OAuth.Framework;

namespace DevDefined.OAuth.Framework
{
    public class TokenBase
    {
        public string Token { get; set; }
        public string ConsumerKey { get; set; }
        public string TokenSecret { get; set; }
    }

    /// <summary>The OAuth parameters of one request, filled in by SignWithToken.</summary>
    public class OAuthContext
    {
        public string RequestMethod { get; set; }
        public Uri RawUri { get; set; }
        public string ConsumerKey { get; set; }
        public string Token { get; set; }
        public string Nonce { get; set; }
        public string Timestamp { get; set; }
        public string SignatureMethod { get; set; }
        public string Version { get; set; }
        public string Signature { get; set; }
        public Dictionary<string, string> FormParameters { get; private set; }

        public OAuthContext()
        {
            Nonce = Guid.NewGuid().ToString();
            Version = "1.0";
            FormParameters = new Dictionary<string, string>();
        }

        /// <summary>The oauth_* pairs that are signed (everything except oauth_signature).</summary>
        public List<KeyValuePair<string, string>> OAuthParameters()
        {
            var list = new List<KeyValuePair<string, string>>();
            list.Add(new KeyValuePair<string, string>("oauth_consumer_key", ConsumerKey));
            if (!String.IsNullOrEmpty(Token))
                list.Add(new KeyValuePair<string, string>("oauth_token", Token));
            list.Add(new KeyValuePair<string, string>("oauth_nonce", Nonce));
            list.Add(new KeyValuePair<string, string>("oauth_timestamp", Timestamp));
            list.Add(new KeyValuePair<string, string>("oauth_signature_method", SignatureMethod));
            list.Add(new KeyValuePair<string, string>("oauth_version", Version));
            return list;
        }

        /// <summary>Authorization header value: OAuth oauth_consumer_key="..", ..., oauth_signature="..".</summary>
        public string GenerateOAuthParametersForHeader()
        {
            var pairs = OAuthParameters();
            pairs.Add(new KeyValuePair<string, string>("oauth_signature", Signature));
            return "OAuth " + String.Join(", ", pairs.Select(p => p.Key + "=\"" + OAuthSigner.Encode(p.Value) + "\""));
        }
    }

    /// <summary>OAuth 1.0a HMAC-SHA1 signing, used by the consumer here and by the service stand-in to verify.</summary>
    public static class OAuthSigner
    {
        /// <summary>RFC 3986 percent-encoding of the UTF-8 bytes; only A-Z a-z 0-9 - . _ ~ stay as they are.</summary>
        public static string Encode(string value)
        {
            var sb = new StringBuilder();
            foreach (byte b in Encoding.UTF8.GetBytes(value ?? String.Empty))
            {
                char c = (char)b;
                if ((c >= 'A' && c <= 'Z') || (c >= 'a' && c <= 'z') || (c >= '0' && c <= '9') || c == '-' || c == '.' || c == '_' || c == '~')
                    sb.Append(c);
                else
                    sb.Append('%').Append(b.ToString("X2"));
            }
            return sb.ToString();
        }

        /// <summary>Decoded name/value pairs of a query or form string ('+' read as a space).</summary>
        public static List<KeyValuePair<string, string>> ParsePairs(string query)
        {
            var list = new List<KeyValuePair<string, string>>();
            foreach (var part in (query ?? String.Empty).TrimStart('?').Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int eq = part.IndexOf('=');
                string name = eq < 0 ? part : part.Substring(0, eq);
                string value = eq < 0 ? String.Empty : part.Substring(eq + 1);
                list.Add(new KeyValuePair<string, string>(Decode(name), Decode(value)));
            }
            return list;
        }

        /// <summary>
        /// The oauth_signature for a request. parameters are the oauth_* pairs (without oauth_signature)
        /// plus any form parameters; the query parameters are taken from uri.
        /// </summary>
        public static string Sign(string method, Uri uri, IEnumerable<KeyValuePair<string, string>> parameters, string consumerSecret, string tokenSecret)
        {
            var normalized = parameters.Concat(ParsePairs(uri.Query))
                .Select(p => new KeyValuePair<string, string>(Encode(p.Key), Encode(p.Value)))
                .OrderBy(p => p.Key, StringComparer.Ordinal).ThenBy(p => p.Value, StringComparer.Ordinal)
                .Select(p => p.Key + "=" + p.Value);
            string url = uri.Scheme.ToLowerInvariant() + "://" + uri.Host.ToLowerInvariant() + (uri.IsDefaultPort ? "" : ":" + uri.Port) + uri.AbsolutePath;
            string baseString = method.ToUpperInvariant() + "&" + Encode(url) + "&" + Encode(String.Join("&", normalized));
            using (var hmac = new HMACSHA1(Encoding.ASCII.GetBytes(Encode(consumerSecret) + "&" + Encode(tokenSecret))))
            {
                return Convert.ToBase64String(hmac.ComputeHash(Encoding.ASCII.GetBytes(baseString)));
            }
        }

        private static string Decode(string value)
        {
            return Uri.UnescapeDataString(value.Replace('+', ' '));
        }
    }
}

namespace DevDefined.OAuth.Consumer
{
    public class OAuthConsumerContext
    {
        public string ConsumerKey { get; set; }
        public string ConsumerSecret { get; set; }
        public string SignatureMethod { get; set; }
        public bool UseHeaderForOAuthParameters { get; set; }
    }

    /// <summary>Holds the consumer, the access token and the form parameters for the requests it creates.</summary>
    public class OAuthSession
    {
        private readonly Dictionary<string, string> formParameters = new Dictionary<string, string>();

        /// <summary>The token endpoint addresses are accepted but not used: SetUp only signs with an existing access token.</summary>
        public OAuthSession(OAuthConsumerContext consumerContext, string requestTokenUrl, string userAuthorizeUrl, string accessTokenUrl)
        {
            ConsumerContext = consumerContext;
        }

        public OAuthConsumerContext ConsumerContext { get; set; }
        public TokenBase AccessToken { get; set; }

        /// <summary>The pairs are added to every request created after this call.</summary>
        public OAuthSession WithFormParameters(Dictionary<string, string> parameters)
        {
            foreach (var p in parameters)
                formParameters[p.Key] = p.Value;
            return this;
        }

        public IConsumerRequest Request()
        {
            var request = new ConsumerRequest(this);
            foreach (var p in formParameters)
                request.Context.FormParameters[p.Key] = p.Value;
            return request;
        }
    }

    public interface IConsumerRequest
    {
        OAuthContext Context { get; }
        IConsumerRequest ForMethod(string method);
        IConsumerRequest ForUri(Uri uri);
        IConsumerRequest SignWithToken();
    }

    public class ConsumerRequest : IConsumerRequest
    {
        private readonly OAuthSession session;

        public ConsumerRequest(OAuthSession session)
        {
            this.session = session;
            Context = new OAuthContext { RequestMethod = "GET" };
        }

        public OAuthContext Context { get; private set; }

        public IConsumerRequest ForMethod(string method)
        {
            Context.RequestMethod = method.ToUpperInvariant();
            return this;
        }

        public IConsumerRequest ForUri(Uri uri)
        {
            Context.RawUri = uri;
            return this;
        }

        /// <summary>Signs with the session's consumer and access token; a new timestamp is taken on every call.</summary>
        public IConsumerRequest SignWithToken()
        {
            var consumer = session.ConsumerContext;
            if (consumer.SignatureMethod != "HMAC-SHA1")
                throw new NotSupportedException("Only HMAC-SHA1 is supported: " + consumer.SignatureMethod);
            var token = session.AccessToken ?? new TokenBase();
            Context.ConsumerKey = consumer.ConsumerKey;
            Context.Token = token.Token;
            Context.SignatureMethod = consumer.SignatureMethod;
            Context.Timestamp = ((long)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds).ToString();
            Context.Signature = OAuthSigner.Sign(Context.RequestMethod, Context.RawUri,
                Context.OAuthParameters().Concat(Context.FormParameters), consumer.ConsumerSecret, token.TokenSecret);
            return this;
        }

        /// <summary>
        /// The signed request with the Authorization header; form parameters are written as an
        /// application/x-www-form-urlencoded body. Writing the body sends the request line, so under
        /// Mono a Method set afterwards is ignored and the request goes out as signed.
        /// </summary>
        public HttpWebRequest ToWebRequest()
        {
            if (!session.ConsumerContext.UseHeaderForOAuthParameters)
                throw new NotSupportedException("Only OAuth parameters in the Authorization header are supported.");
            var request = (HttpWebRequest)WebRequest.Create(Context.RawUri);
            request.Method = Context.RequestMethod;
            request.Headers[HttpRequestHeader.Authorization] = Context.GenerateOAuthParametersForHeader();
            if (Context.FormParameters.Count > 0)
            {
                byte[] body = Encoding.ASCII.GetBytes(String.Join("&", Context.FormParameters.Select(p => OAuthSigner.Encode(p.Key) + "=" + OAuthSigner.Encode(p.Value))));
                request.ContentType = "application/x-www-form-urlencoded";
                request.ContentLength = body.Length;
                using (Stream stream = request.GetRequestStream())
                    stream.Write(body, 0, body.Length);
            }
            else if (Context.RequestMethod != "GET")
                request.ContentLength = 0; // Mono sends a POST without a body with no Content-Length at all
            return request;
        }
    }
}
