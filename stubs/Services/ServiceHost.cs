// Stand-in for the online services SetUp calls (sync service XML endpoints, IAM hydration and the
// OAuth 2 sign-in service): an HttpListener on 127.0.0.1 that keeps all state in memory.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security;
using System.Text;
using System.Threading;
using System.Xml;
using DevDefined.OAuth.Framework;

namespace Services
{
    public class ServiceHost : IDisposable
    {
        private const string ApiNs = "http://quickbooks.intuit.com/api/v1";
        private const string PlatNs = "http://platform.intuit.com/api/v1";
        private const string CdmNs = "http://www.intuit.com/sb/cdm/v2";
        private const string Json = "application/json; charset=utf-8";
        private const string Xml = "application/xml";
        private const string Form = "application/x-www-form-urlencoded";

        private class Account
        {
            public string Email, Password, FirstName, LastName, AuthId;
            public readonly List<Realm> Realms = new List<Realm>();
        }

        private class Realm
        {
            public string Id, Name;
            public bool IsSample;
        }

        private class AccessToken
        {
            public string Secret, ConsumerKey;
            public Account Account;
        }

        private class Bearer
        {
            public Account Account;
            public bool Expired;
        }

        private readonly object sync = new object();
        private readonly Dictionary<string, string> consumers = new Dictionary<string, string>();
        private readonly Dictionary<string, Account> accounts = new Dictionary<string, Account>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, AccessToken> accessTokens = new Dictionary<string, AccessToken>();
        private readonly Dictionary<string, Bearer> bearers = new Dictionary<string, Bearer>();
        private readonly HttpListener listener = new HttpListener();
        private readonly string basePath;
        private long lastId = 100000000;

        private ServiceHost(string baseUrl)
        {
            BaseUrl = baseUrl.EndsWith("/") ? baseUrl : baseUrl + "/";
            basePath = new Uri(BaseUrl).AbsolutePath;
            listener.Prefixes.Add(BaseUrl);
        }

        /// <summary>Base address ending in "/"; SetUp appends the endpoint names to it.</summary>
        public string BaseUrl { get; private set; }

        /// <summary>Starts listening on baseUrl (e.g. http://127.0.0.1:8765/) and returns at once.</summary>
        public static ServiceHost Start(string baseUrl)
        {
            var host = new ServiceHost(baseUrl);
            host.listener.Start();
            new Thread(host.Listen) { IsBackground = true, Name = "Services" }.Start();
            return host;
        }

        public void Stop()
        {
            listener.Close();
        }

        public void Dispose()
        {
            Stop();
        }

        /// <summary>Marks an OAuth 2 bearer token expired: protected endpoints reject it, oauth2/refresh still takes it.</summary>
        public void ExpireToken(string bearerToken)
        {
            lock (sync)
            {
                Bearer bearer;
                if (bearers.TryGetValue(bearerToken, out bearer))
                    bearer.Expired = true;
            }
        }

        private void Listen()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    return; // stopped
                }
                ThreadPool.QueueUserWorkItem(_ => Handle(context));
            }
        }

        private void Handle(HttpListenerContext context)
        {
            try
            {
                string path = context.Request.Url.AbsolutePath;
                string name = path.StartsWith(basePath) ? path.Substring(basePath.Length) : path;
                string body = ReadBody(context.Request);
                lock (sync)
                {
                    Route(context, name, body);
                }
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex);
                try { Respond(context, 500, "text/plain", ex.Message); } catch (Exception) { }
            }
        }

        private void Route(HttpListenerContext context, string name, string body)
        {
            var request = context.Request;
            string method = request.HttpMethod;
            if (name == "InitEndPoint" && method == "GET")
                Init(context);
            else if (name == "PulseCheckEndPoint" && method == "POST")
                Respond(context, 200, Xml, Element("PulseCheckResponse", ApiNs, Leaf("ErrorCode", "none") + Leaf("PulseCheckEnabled", "true")));
            else if (name == "DoesUserExistEndPoint" && method == "POST")
                DoesUserExist(context);
            else if (name == "LoginEndPoint" && method == "POST")
                Login(context);
            else if (name == "RegisterIPPAccountEndPoint" && method == "POST")
                Register(context, body);
            else if (name == "CreateCompanyEndPoint" && method == "POST")
                CreateCompany(context, body);
            else if (name == "IPPGetUserInfo" && method == "GET")
                UserInfoXml(context, body);
            else if (name == "IAMHydration" && method == "GET")
                Hydration(context);
            else if (name == "oauth2/signin" && method == "POST")
                SignIn(context, body);
            else if (name == "oauth2/refresh" && method == "POST")
                Refresh(context, body);
            else if (name == "oauth2/userinfo" && method == "GET")
                UserInfoJson(context);
            else
                Respond(context, 404, "text/plain", "No such endpoint: " + method + " " + name);
        }

        // --- sync service endpoints ---

        /// <summary>GET: issues a consumer key and secret, answered form-encoded.</summary>
        private void Init(HttpListenerContext context)
        {
            string key, secret;
            NewConsumer(out key, out secret);
            Respond(context, 200, Form, FormEncode("oauth_consumer_key", key, "oauth_consumer_secret", secret));
        }

        /// <summary>POST with header xoauth_username: RegisterResponse with user_exists or no_such_record.</summary>
        private void DoesUserExist(HttpListenerContext context)
        {
            bool exists = accounts.ContainsKey(context.Request.Headers["xoauth_username"] ?? "");
            Respond(context, 200, Xml, Element("RegisterResponse", ApiNs, Error(exists ? "user_exists" : "no_such_record", exists ? "User exists." : "No such user.")));
        }

        /// <summary>POST with headers xoauth_username, xoauth_password, xoauth_consumer_key: RegisterOAuthResponse.</summary>
        private void Login(HttpListenerContext context)
        {
            var headers = context.Request.Headers;
            if (!consumers.ContainsKey(headers["xoauth_consumer_key"] ?? ""))
            {
                UnknownConsumer(context);
                return;
            }
            Account account;
            if (!accounts.TryGetValue(headers["xoauth_username"] ?? "", out account))
                RegisterOAuthError(context, "no_such_record", "No such user.");
            else if (account.Password != headers["xoauth_password"])
                RegisterOAuthError(context, "invalid_login", "Invalid user name or password.");
            else
                RegisterOAuthAnswer(context, account, headers["xoauth_consumer_key"]);
        }

        /// <summary>POST with the Login headers and a RegisterUserRequest body (FirstName, LastName, ...).</summary>
        private void Register(HttpListenerContext context, string body)
        {
            var headers = context.Request.Headers;
            if (!consumers.ContainsKey(headers["xoauth_consumer_key"] ?? ""))
            {
                UnknownConsumer(context);
                return;
            }
            string email = headers["xoauth_username"], password = headers["xoauth_password"];
            if (String.IsNullOrEmpty(email) || String.IsNullOrEmpty(password))
            {
                RegisterOAuthError(context, "unknown_error", "User name and password are required.");
                return;
            }
            if (accounts.ContainsKey(email))
            {
                RegisterOAuthError(context, "user_exists", "User exists.");
                return;
            }
            var doc = LoadXml(body);
            var account = new Account
            {
                Email = email,
                Password = password,
                FirstName = ChildText(doc, ApiNs, "FirstName"),
                LastName = ChildText(doc, ApiNs, "LastName"),
                AuthId = NewId()
            };
            accounts.Add(email, account);
            RegisterOAuthAnswer(context, account, headers["xoauth_consumer_key"]);
        }

        /// <summary>OAuth 1.0a signed POST of a CompanyRequest body: creates a realm for the company name.</summary>
        private void CreateCompany(HttpListenerContext context, string body)
        {
            var account = OAuth1Account(context.Request, body);
            if (account == null)
            {
                Unauthorized(context, "OAuth");
                return;
            }
            var doc = LoadXml(body);
            var realm = new Realm
            {
                Id = NewId(),
                Name = ChildText(doc, CdmNs, "QBNRegisteredCompanyName"),
                IsSample = ChildText(doc, CdmNs, "SampleFile") == "true"
            };
            account.Realms.Add(realm);
            string metaData = Leaf("ExternalRealmId", realm.Id) + Leaf("QBNRegisteredCompanyName", realm.Name)
                + Leaf("SampleFile", realm.IsSample ? "true" : "false") + Leaf("QBNCompanyUserAdminIdNumber", account.AuthId) + Leaf("SyncEnabled", "true");
            Respond(context, 200, Xml, Element("RestResponse", CdmNs, Element("CompaniesMetaData", null, Element("CompanyMetaData", null, metaData))));
        }

        /// <summary>GET signed with OAuth 1.0a or carrying a bearer token: UserResponse with ErrorCode 0.</summary>
        private void UserInfoXml(HttpListenerContext context, string body)
        {
            var account = BearerAccount(context.Request) ?? OAuth1Account(context.Request, body);
            if (account == null)
            {
                Unauthorized(context, "OAuth");
                return;
            }
            string user = Leaf("FirstName", account.FirstName) + Leaf("LastName", account.LastName)
                + Leaf("EmailAddress", account.Email) + Leaf("ScreenName", account.Email) + Leaf("IsVerified", "true");
            Respond(context, 200, Xml, Element("UserResponse", ApiNs, Leaf("ErrorCode", "0") + Element("User", null, user)));
        }

        // --- IAM hydration and OAuth 2 ---

        /// <summary>GET ?target_url=... with a bearer token: {"hydrationURL": target plus a fresh one-time token}.</summary>
        private void Hydration(HttpListenerContext context)
        {
            if (BearerAccount(context.Request) == null)
            {
                Unauthorized(context, "Bearer");
                return;
            }
            string target = Query(context.Request, "target_url");
            if (String.IsNullOrEmpty(target))
            {
                Respond(context, 400, "text/plain", "target_url is required.");
                return;
            }
            string url = target + (target.Contains("?") ? "&" : "?") + "hydration_token=" + NewToken();
            Respond(context, 200, Json, "{\"hydrationURL\":" + JsonString(url) + "}");
        }

        /// <summary>POST username=email: bearer token plus the OAuth 1.0a keys of a new consumer, form-encoded; 404 if unknown.</summary>
        private void SignIn(HttpListenerContext context, string body)
        {
            Account account;
            if (!accounts.TryGetValue(FormValue(body, "username") ?? "", out account))
            {
                Respond(context, 404, "text/plain", "No such user.");
                return;
            }
            string consumerKey, consumerSecret, token, tokenSecret;
            NewConsumer(out consumerKey, out consumerSecret);
            NewAccessToken(account, consumerKey, out token, out tokenSecret);
            Respond(context, 200, Form, FormEncode("access_token", NewBearer(account), "auth_id", account.AuthId, "email", account.Email,
                "first_name", account.FirstName, "last_name", account.LastName, "oauth_consumer_key", consumerKey,
                "oauth_consumer_secret", consumerSecret, "oauth_token", token, "oauth_token_secret", tokenSecret));
        }

        /// <summary>POST access_token=old (expired or not): revokes it and answers access_token=new; 401 if unknown.</summary>
        private void Refresh(HttpListenerContext context, string body)
        {
            string old = FormValue(body, "access_token") ?? "";
            Bearer bearer;
            if (!bearers.TryGetValue(old, out bearer))
            {
                Unauthorized(context, "Bearer");
                return;
            }
            bearers.Remove(old);
            Respond(context, 200, Form, FormEncode("access_token", NewBearer(bearer.Account)));
        }

        /// <summary>GET with a bearer token: {"userId": auth id, "email": email}.</summary>
        private void UserInfoJson(HttpListenerContext context)
        {
            var account = BearerAccount(context.Request);
            if (account == null)
                Unauthorized(context, "Bearer");
            else
                Respond(context, 200, Json, "{\"userId\":" + JsonString(account.AuthId) + ",\"email\":" + JsonString(account.Email) + "}");
        }

        // --- credentials ---

        private void NewConsumer(out string key, out string secret)
        {
            key = NewToken();
            secret = NewToken();
            consumers.Add(key, secret);
        }

        private void NewAccessToken(Account account, string consumerKey, out string token, out string secret)
        {
            token = NewToken();
            secret = NewToken();
            accessTokens.Add(token, new AccessToken { Secret = secret, ConsumerKey = consumerKey, Account = account });
        }

        private string NewBearer(Account account)
        {
            string token = NewToken();
            bearers.Add(token, new Bearer { Account = account });
            return token;
        }

        private Account BearerAccount(HttpListenerRequest request)
        {
            string header = request.Headers["Authorization"] ?? "";
            Bearer bearer;
            if (!header.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase) || !bearers.TryGetValue(header.Substring(7).Trim(), out bearer) || bearer.Expired)
                return null;
            return bearer.Account;
        }

        /// <summary>
        /// The account of a valid OAuth 1.0a HMAC-SHA1 Authorization header, or null. The pairs of a
        /// form-encoded body are part of the signature.
        /// </summary>
        private Account OAuth1Account(HttpListenerRequest request, string body)
        {
            string header = request.Headers["Authorization"] ?? "";
            if (!header.StartsWith("OAuth ", StringComparison.OrdinalIgnoreCase))
                return null;
            var oauth = new Dictionary<string, string>();
            foreach (string part in header.Substring(6).Split(','))
            {
                int eq = part.IndexOf('=');
                if (eq > 0)
                    oauth[part.Substring(0, eq).Trim()] = Uri.UnescapeDataString(part.Substring(eq + 1).Trim().Trim('"'));
            }
            string consumerKey, token, signature, consumerSecret;
            AccessToken access;
            if (!oauth.TryGetValue("oauth_consumer_key", out consumerKey) || !oauth.TryGetValue("oauth_token", out token)
                || !oauth.TryGetValue("oauth_signature", out signature) || !consumers.TryGetValue(consumerKey, out consumerSecret)
                || !accessTokens.TryGetValue(token, out access) || access.ConsumerKey != consumerKey)
                return null;
            var signed = oauth.Where(p => p.Key.StartsWith("oauth_") && p.Key != "oauth_signature").ToList();
            if ((request.ContentType ?? "").StartsWith(Form, StringComparison.OrdinalIgnoreCase))
                signed.AddRange(OAuthSigner.ParsePairs(body));
            return OAuthSigner.Sign(request.HttpMethod, request.Url, signed, consumerSecret, access.Secret) == signature ? access.Account : null;
        }

        /// <summary>Answers a RegisterOAuthResponse with a new access token pair and opaque token for the account.</summary>
        private void RegisterOAuthAnswer(HttpListenerContext context, Account account, string consumerKey)
        {
            string token, secret, opaque = NewToken();
            NewAccessToken(account, consumerKey, out token, out secret);
            Respond(context, 200, Xml, Element("RegisterOAuthResponse", ApiNs, Error("none", "Success") + Leaf("AccessToken", token)
                + Leaf("AccessTokenSecret", secret) + Leaf("OpaqueToken", opaque)));
        }

        private void RegisterOAuthError(HttpListenerContext context, string code, string message)
        {
            Respond(context, 200, Xml, Element("RegisterOAuthResponse", ApiNs, Error(code, message)));
        }

        private void UnknownConsumer(HttpListenerContext context)
        {
            Respond(context, 200, Xml, Element("PlatformResponse", ApiNs, Error("unknown_error", "Unknown consumer key.")));
        }

        private void Unauthorized(HttpListenerContext context, string scheme)
        {
            context.Response.AddHeader("WWW-Authenticate", scheme);
            Respond(context, 401, "text/plain", "Unauthorized");
        }

        private string NewId()
        {
            return (++lastId).ToString();
        }

        private static string NewToken()
        {
            return Guid.NewGuid().ToString("N");
        }

        // --- HTTP and XML helpers ---

        private static void Respond(HttpListenerContext context, int status, string contentType, string body)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(body);
            var response = context.Response;
            response.StatusCode = status;
            response.ContentType = contentType;
            response.ContentLength64 = bytes.Length;
            response.OutputStream.Write(bytes, 0, bytes.Length);
            response.Close();
        }

        private static string ReadBody(HttpListenerRequest request)
        {
            using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
                return reader.ReadToEnd();
        }

        /// <summary>The body as XML; a body that is not XML (empty or form-encoded) gives an empty document.</summary>
        private static XmlDocument LoadXml(string body)
        {
            var doc = new XmlDocument();
            if (body.TrimStart().StartsWith("<"))
                doc.LoadXml(body);
            return doc;
        }

        /// <summary>Text of the first element with this name and namespace anywhere in doc, or "".</summary>
        private static string ChildText(XmlDocument doc, string ns, string name)
        {
            var node = doc.GetElementsByTagName(name, ns).Cast<XmlNode>().FirstOrDefault();
            return node == null ? "" : node.InnerText;
        }

        private static string FormValue(string body, string name)
        {
            return OAuthSigner.ParsePairs(body).Where(p => p.Key == name).Select(p => p.Value).FirstOrDefault();
        }

        private static string Query(HttpListenerRequest request, string name)
        {
            int q = request.RawUrl.IndexOf('?');
            return q < 0 ? null : OAuthSigner.ParsePairs(request.RawUrl.Substring(q)).Where(p => p.Key == name).Select(p => p.Value).FirstOrDefault();
        }

        private static string FormEncode(params string[] pairs)
        {
            var parts = new List<string>();
            for (int i = 0; i < pairs.Length; i += 2)
                parts.Add(OAuthSigner.Encode(pairs[i]) + "=" + OAuthSigner.Encode(pairs[i + 1]));
            return String.Join("&", parts);
        }

        /// <summary>An element around XML content; a null ns keeps the parent's default namespace.</summary>
        private static string Element(string name, string ns, string content)
        {
            return "<" + name + (ns == null ? "" : " xmlns=\"" + ns + "\"") + ">" + content + "</" + name + ">";
        }

        /// <summary>An element in the parent's namespace around escaped text.</summary>
        private static string Leaf(string name, string text)
        {
            return Element(name, null, SecurityElement.Escape(text ?? ""));
        }

        /// <summary>ErrorCode and ErrorMessage children in the platform namespace.</summary>
        private static string Error(string code, string message)
        {
            return Element("ErrorCode", PlatNs, code) + Element("ErrorMessage", PlatNs, SecurityElement.Escape(message));
        }

        private static string JsonString(string value)
        {
            var sb = new StringBuilder("\"");
            foreach (char c in value ?? "")
            {
                if (c == '"' || c == '\\')
                    sb.Append('\\').Append(c);
                else if (c < ' ')
                    sb.AppendFormat("\\u{0:x4}", (int)c);
                else
                    sb.Append(c);
            }
            return sb.Append('"').ToString();
        }
    }
}
