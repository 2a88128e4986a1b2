/*
 * Talks to a remote account service over HTTP for setup: checks that the service is up, checks
 * whether a user exists, logs in or registers a user, and creates a company. Each call builds an
 * HttpWebRequest to an endpoint read from EnvConfig.Current, passes credentials in custom headers,
 * reads the whole response as a string and hands it to a private parser. Each parser checks the
 * closing root tag, loads the XML, reads nodes by namespace-qualified XPath, and then either
 * returns a value or throws InvalidResponseException or IPPException. Login and RegisterIPPAccount
 * first fetch a consumer key and secret through Init, once per instance, and then store the access
 * tokens they receive in OAuthTokens. CreateCompany needs OAuthTokens to be set already, either by
 * one of those calls or by a caller, so it must come after them.
 */
using System;
using System.Linq;
using System.IO;
using System.Xml;
using System.Net;
using System.Collections.Specialized;
using System.Web;
using SetUp.IPPCommonTypes;
using Intuit.IntuitSyncManager.SyncManagerServiceCommonTypes;
using Intuit.IntuitSyncManager.SyncServicesConfig;
using ManagedCommon.Utils.Tracing;

namespace SetUp.IPPAPIs
{
    /// <summary>
    /// One instance holds the license key, the product id, the consumer key pair and the current
    /// access tokens, and reuses them across calls; nothing here guards concurrent use.
    /// </summary>
    public class IPPAPIsConsumer
    {
        
        #region Class Variables

        /// <summary>
        /// Names of the custom request headers that carry the user name, password, consumer key and
        /// license number; the server reads credentials from these headers rather than from the
        /// body.
        /// </summary>
        private readonly string XOAUTH_USERNAME = "xoauth_username";
        private readonly string XOAUTH_PASSWORD = "xoauth_password";
        private readonly string XOAUTH_CONSUMER_KEY  = "xoauth_consumer_key";
        private readonly string XOAUTH_LICENSE_NUMBER = "xoauth_license_number";

        /// <summary>
        /// Applied as ReadWriteTimeout, in milliseconds, so it limits each read or write on the
        /// request and response streams.
        /// </summary>
        private readonly int IPP_TIMEOUT = 5000;
        /// <summary>
        /// Applied as Timeout, in milliseconds, so it limits the wait for GetResponse and
        /// GetRequestStream.
        /// </summary>
        private readonly int INT_TIMEOUT = 10000;

        /// <summary>
        /// ConsumerKey stays empty until Init succeeds; Login and RegisterIPPAccount test it to
        /// decide whether Init must run first.
        /// </summary>
        private string ProductId = String.Empty;
        private string ConsumerKey = String.Empty;
        private string QBLicenseKey = String.Empty;
        /// <summary>
        /// The secret is never sent in a header; it is only copied into the OAuthCredentials built
        /// after a login or registration.
        /// </summary>
        private string ConsumerKeySecret = String.Empty;
        /// <summary>
        /// Public so a caller can supply tokens directly; CreateCompany refuses to run while this
        /// is null.
        /// </summary>
        public OAuthCredentials OAuthTokens { get; set; }

        #endregion

        #region XML Requests

        

        /// <summary>
        /// Template for CreateCompany: the empty CompanyMetaData element is filled with child
        /// elements that take the root's default namespace.
        /// </summary>
        private readonly string CompanyCreateRequest = "<CompanyRequest xmlns=\"http://www.intuit.com/sb/cdm/v2\" > " +
                                                            "<Action>POST</Action> " +
                                                            "<CompanyMetaData> " +
                                                            "</CompanyMetaData>" +
                                                            "</CompanyRequest>";        
        

        /// <summary>
        /// Template for RegisterIPPAccount; profile fields are appended directly under the root
        /// element, and the UTF-8 declaration stays in OuterXml when it is sent.
        /// </summary>
        private readonly string RegisterUserRequestXml = "<?xml version=\"1.0\" encoding=\"utf-8\"?> " +
                                                        "<RegisterUserRequest xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns=\"http://quickbooks.intuit.com/api/v1\"> " +
                                                        "</RegisterUserRequest>";

        /// <summary>
        /// Used only as the namespace URI bound to the platv1 prefix, because ErrorCode and
        /// ErrorMessage live in this namespace rather than in the response root's own namespace;
        /// nothing is fetched from it.
        /// </summary>
        private readonly string IPPPlatformUrl = "http://platform.intuit.com/api/v1";

        #endregion

        /// <summary>
        /// Only stores the two values and makes no network call, so the consumer key is fetched
        /// lazily on the first Login or RegisterIPPAccount.
        /// </summary>
        public IPPAPIsConsumer(string QBLicenseKey, string ProductId)
        {
            this.QBLicenseKey = QBLicenseKey;
            this.ProductId = ProductId;
        }

        /// <summary>
        /// Make call to Intuit server to check if server is up
        /// </summary>
        /// <returns></returns>
        public bool PingIPP()
        {
            // Sends only the license number header, with no user credentials.
            HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(EnvConfig.Current[SyncService.PulseCheckEndPoint]);
            webRequest.Method = "POST";
            webRequest.Headers.Add(XOAUTH_LICENSE_NUMBER, QBLicenseKey);

            webRequest.Timeout = INT_TIMEOUT;
            webRequest.ReadWriteTimeout = IPP_TIMEOUT;
            // A zero ContentLength lets the POST go out without the request stream ever being
            // opened.
            webRequest.ContentLength = 0;

            string response = String.Empty;
            // GetResponse throws WebException for error HTTP statuses and timeouts, so in those
            // cases the parser is never reached and the exception goes straight to the caller.
            using (System.Net.WebResponse resp = webRequest.GetResponse())
            {
                using (StreamReader sr = new StreamReader(resp.GetResponseStream()))
                {
                    response = sr.ReadToEnd();
                }
            }
            // ParsePing either returns true or throws, so this method never returns false.
            return ParsePing(response);
        }

        /// <summary>
        /// Make call to Intuit server to check if user exists with given user id
        /// </summary>
        /// <param name="userID"></param>
        /// <returns></returns>
        public bool DoesUserExists(string userID)
        {
            HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(EnvConfig.Current[SyncService.DoesUserExistEndPoint]);
            webRequest.Method = "POST";
            webRequest.Timeout = INT_TIMEOUT;
            webRequest.ReadWriteTimeout = IPP_TIMEOUT;
            webRequest.ContentLength = 0;

            // The user id is the only input; no password or consumer key is needed for this check.
            webRequest.Headers.Add(XOAUTH_USERNAME, userID);
            webRequest.Headers.Add(XOAUTH_LICENSE_NUMBER, QBLicenseKey);
            
            string response = String.Empty;
            using (System.Net.WebResponse resp = webRequest.GetResponse())
            {
                using (StreamReader sr = new StreamReader(resp.GetResponseStream()))
                {
                    response = sr.ReadToEnd();
                }
            }
            // Returns true for user_exists and false for no_such_record; any other error code
            // throws IPPException.
            return ParseDoesUserExistResponse(response);
        }

        /// <summary>
        /// Logins with provided userid and optionally returns opaque token if user is new.
        /// Registers OAuth if user has already has an accountID (but is a new user to synchronization)
        /// </summary>
        /// <param name="userID"></param>
        /// <param name="password"></param>
        /// <returns></returns>
        public LoginTokens Login(string userID, string password)
        {
            // Lazy one-time fetch of the consumer pair. If Init throws, ConsumerKey stays empty,
            // so the next call tries again.
            if (String.IsNullOrEmpty(ConsumerKey))
            {
                Init();
            }

            HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(EnvConfig.Current[SyncService.LoginEndPoint].ToString());
            webRequest.Method = "POST";
            webRequest.Timeout = INT_TIMEOUT;
            webRequest.ReadWriteTimeout = IPP_TIMEOUT;
            webRequest.ContentLength = 0;
            // The content type is declared even though the body is empty; the credentials travel
            // only in the headers below.
            webRequest.ContentType = "application/xml";

            webRequest.Headers.Add(XOAUTH_USERNAME, userID);
            webRequest.Headers.Add(XOAUTH_PASSWORD, password);
            webRequest.Headers.Add(XOAUTH_LICENSE_NUMBER, QBLicenseKey);
            // Only the key is sent; the secret fetched with it by Init stays local.
            webRequest.Headers.Add(XOAUTH_CONSUMER_KEY, ConsumerKey);
            
            string response = String.Empty;
            using (System.Net.WebResponse resp = webRequest.GetResponse())
            {
                using (StreamReader sr = new StreamReader(resp.GetResponseStream()))
                {
                    response = sr.ReadToEnd();
                }
            }

            string AccessToken;
            string AccessTokenSecret;
            string Opaque_token;
            // Throws on any error code or malformed reply. When it returns, the access token and
            // secret nodes were present, while the opaque token may be empty.
            ParseRegisterOAuthResponse(response, out AccessToken, out AccessTokenSecret, out Opaque_token);

            // Replaced only after a successful parse, so a failed login leaves the previous
            // OAuthTokens untouched.
            OAuthTokens = new OAuthCredentials()
            {
                ConsumerKey = this.ConsumerKey, 
                ConsumerKeySecret = this.ConsumerKeySecret,
                AccessKey = AccessToken,
                AccessKeySecret = AccessTokenSecret
            };

            // The returned LoginTokens refers to the same OAuthCredentials object that is stored
            // in OAuthTokens.
            return new LoginTokens() { OAuthTokens = this.OAuthTokens, OpaqueToken = Opaque_token };
        }

        /// <summary>
        /// Create an IPP account, given the username/password/first/lastname and optional security question
        /// </summary>
        /// <param name="regRequest"></param>
        /// <returns></returns>
        public LoginTokens RegisterIPPAccount(RegisterIPPAccountRequest regRequest)
        {
            // Same lazy consumer-key fetch as in Login; the key is needed for the header below.
            if (String.IsNullOrEmpty(ConsumerKey))
            {
                Init();
            }

            // ContentLength is not set here because the body is written through GetRequestStream
            // further down.
            HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(EnvConfig.Current[SyncService.RegisterIPPAccountEndPoint].ToString());
            webRequest.Method = "POST";
            webRequest.ContentType = "application/xml";
            webRequest.Timeout = INT_TIMEOUT;
            webRequest.ReadWriteTimeout = IPP_TIMEOUT;

            // User id and password go in headers, while names, product id and the optional
            // security question go in the XML body.
            webRequest.Headers.Add(XOAUTH_USERNAME, regRequest.UserID);
            webRequest.Headers.Add(XOAUTH_PASSWORD, regRequest.Password);
            webRequest.Headers.Add(XOAUTH_LICENSE_NUMBER, QBLicenseKey);
            webRequest.Headers.Add(XOAUTH_CONSUMER_KEY, ConsumerKey);
            
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.LoadXml(RegisterUserRequestXml);

            XmlNamespaceManager ns = new XmlNamespaceManager(xmlDoc.NameTable);
            // XPath has no syntax for a default namespace, so the root's namespace is bound to a
            // prefix in order to select it.
            ns.AddNamespace("apiv1", xmlDoc.DocumentElement.NamespaceURI);

            XmlNode parent = xmlDoc.SelectSingleNode("/apiv1:RegisterUserRequest", ns);
            AddChildNode(xmlDoc, parent, "FirstName", regRequest.FirstName);
            AddChildNode(xmlDoc, parent, "LastName", regRequest.LastName);
            AddChildNode(xmlDoc, parent, "ProductId", ProductId);
            // The question and the answer are added as a pair, and only when a question is given;
            // the answer is not checked on its own.
            if(!String.IsNullOrEmpty(regRequest.SecurityQuestion))
            {
                AddChildNode(xmlDoc, parent, "SecurityQuestion", regRequest.SecurityQuestion);
                AddChildNode(xmlDoc, parent, "SecurityAnswer", regRequest.SecurityAnswer);
            }

            // The body must be written and its stream closed before GetResponse is called, which
            // is why this block comes first.
            using (Stream strm = webRequest.GetRequestStream())
            {
                using (StreamWriter sw = new StreamWriter(strm))
                {
                    sw.Write(xmlDoc.OuterXml);
                }
            }

            String response = String.Empty;    
            using (System.Net.WebResponse resp = webRequest.GetResponse())
            {
                using (StreamReader sr = new StreamReader(resp.GetResponseStream()))
                {
                    response = sr.ReadToEnd();
                }
            }

            string AccessToken;
            string AccessTokenSecret;
            string Opaque_token;
            // Registration replies in the same RegisterOAuthResponse format as login, so the same
            // parser and the same token handling apply.
            ParseRegisterOAuthResponse(response, out AccessToken, out AccessTokenSecret, out Opaque_token);

            OAuthTokens = new OAuthCredentials()
            {
                ConsumerKey = this.ConsumerKey,
                ConsumerKeySecret = this.ConsumerKeySecret,
                AccessKey = AccessToken,
                AccessKeySecret = AccessTokenSecret
            };

            return new LoginTokens() { OAuthTokens = this.OAuthTokens, OpaqueToken = Opaque_token };
        }

        /// <summary>
        /// Create a brand new company, given the name of the company, 
        /// whether you want to create a sample company or blank company
        /// </summary>
        /// <param name="companyInfo"></param>
        /// <returns></returns>
        public CompanyResponse CreateCompany(CompanyRequest companyInfo)
        {
            // Tokens come from Login, RegisterIPPAccount or a caller setting OAuthTokens; without
            // them the request cannot be authorized.
            if (OAuthTokens == null)
            {
                throw new InvalidOperationException("Null OAuth credentials, cannot continue");
            }

            XmlDocument requestDoc = new XmlDocument();
            requestDoc.LoadXml(CompanyCreateRequest);

            XmlNamespaceManager ns = new XmlNamespaceManager(requestDoc.NameTable);
            ns.AddNamespace("cdmv2", requestDoc.DocumentElement.NamespaceURI);

            // Children are appended inside CompanyMetaData, not under the root.
            XmlNode parent = requestDoc.SelectSingleNode("/cdmv2:CompanyRequest/cdmv2:CompanyMetaData", ns);
            AddChildNode(requestDoc, parent, "QBNRegisteredCompanyName", companyInfo.CompanyName);
            // Writes lowercase "true" or "false" to match the XML boolean form.
            AddChildNode(requestDoc, parent, "SampleFile", companyInfo.IsSample ? "true" : "false");
            AddChildNode(requestDoc, parent, "SyncEnvironmentName", "ecosystem");

            // Unlike the other calls, this request is sent through the processor built from the
            // current OAuthTokens rather than with custom credential headers.
            SetUp.Utils.OAuthWebRequestProcessor processor = new SetUp.Utils.OAuthWebRequestProcessor(OAuthTokens);

            string response = processor.PostWebRequestForXmlContentType(EnvConfig.Current[SyncService.CreateCompanyEndPoint].ToString(), requestDoc.OuterXml);

            return ParseCompanyCreateResponse(response);
        }         

        #region Private Functions

        /// <summary>
        /// Creates the element in the document element's namespace, so it serializes without a
        /// prefix like the rest of the template. Elements appear in the order of the calls.
        /// </summary>
        private void AddChildNode(XmlDocument xmlDoc, XmlNode parentNode, string nodeName, string nodeValue)
        {
            XmlElement newChildNode = xmlDoc.CreateElement(nodeName, xmlDoc.DocumentElement.NamespaceURI);
            newChildNode.InnerText = nodeValue;

            parentNode.AppendChild(newChildNode);
        }

        /// <summary>
        /// Get the consumer key/secret
        /// </summary>
        private void Init()
        {
            // Fetches the consumer pair with a GET. The reply is form-encoded text rather than XML
            // and is handed to ParseConsumerKey, which sets both fields or throws.
            try
            {
                HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(EnvConfig.Current[SyncService.InitEndPoint]);
                webRequest.Method = "GET";
                webRequest.Timeout = INT_TIMEOUT;
                webRequest.ReadWriteTimeout = IPP_TIMEOUT;
                webRequest.ContentLength = 0;

                string response = String.Empty;
                using (WebResponse webResp = webRequest.GetResponse())
                {
                    using (StreamReader sr = new StreamReader(webResp.GetResponseStream()))
                    {
                        response = sr.ReadToEnd();
                    }
                }
                ParseConsumerKey(response);
            }
            catch(Exception ex)
            {
                throw ex;
            }
        }

        private CompanyResponse ParseCompanyCreateResponse(string createCompanyResponse)
        {
            // Trim first, so that a trailing newline does not defeat the closing-tag test. The tag
            // test keeps non-XML error bodies away from LoadXml.
            createCompanyResponse = createCompanyResponse.Trim();
            if (createCompanyResponse.EndsWith("</RestResponse>", StringComparison.OrdinalIgnoreCase))
            {
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.LoadXml(createCompanyResponse);

                XmlNamespaceManager ns = new XmlNamespaceManager(xmlDoc.NameTable);
                ns.AddNamespace("cdmv2", xmlDoc.DocumentElement.NamespaceURI);

                XmlNode realmIdNode = xmlDoc.SelectSingleNode("/cdmv2:RestResponse" + 
                    "/cdmv2:CompaniesMetaData/cdmv2:CompanyMetaData" +
                    "/cdmv2:ExternalRealmId", ns);
                // ExternalRealmId is the only required field; a reply without it counts as a
                // failed creation even though it ended with the right tag.
                if (realmIdNode == null)
                {
                    TraceMessage.Error("CreateCompany Failed, Error: " + createCompanyResponse);
                    throw new IPPException(IPPErrorCodes.unknown_error, "Error Response: " + createCompanyResponse);
                }

                // The remaining fields are optional: a missing string node becomes an empty string
                // and a missing flag becomes false.
                XmlNode companyNameNode = xmlDoc.SelectSingleNode("/cdmv2:RestResponse" +
                    "/cdmv2:CompaniesMetaData/cdmv2:CompanyMetaData" +
                    "/cdmv2:QBNRegisteredCompanyName", ns);

                XmlNode isSampleFileNode = xmlDoc.SelectSingleNode("/cdmv2:RestResponse" +
                    "/cdmv2:CompaniesMetaData/cdmv2:CompanyMetaData" +
                    "/cdmv2:SampleFile", ns);

                XmlNode userAdminIdNode = xmlDoc.SelectSingleNode("/cdmv2:RestResponse" +
                    "/cdmv2:CompaniesMetaData/cdmv2:CompanyMetaData" +
                    "/cdmv2:QBNCompanyUserAdminIdNumber", ns);

                XmlNode syncEnabledNode = xmlDoc.SelectSingleNode("/cdmv2:RestResponse" +
                    "/cdmv2:CompaniesMetaData/cdmv2:CompanyMetaData" +
                    "/cdmv2:SyncEnabled", ns);

                return new CompanyResponse()
                {
                    RealmId = realmIdNode.InnerText,
                    QBNRegisteredCompanyName = companyNameNode == null ? String.Empty : companyNameNode.InnerText,
                    IsSampleFile = isSampleFileNode == null ? false : Convert.ToBoolean(isSampleFileNode.InnerText),
                    QBNCompanyUserAdminIdNumber = userAdminIdNode == null ? String.Empty : userAdminIdNode.InnerText,
                    IsSyncEnabled = syncEnabledNode == null ? false : Convert.ToBoolean(syncEnabledNode.InnerText)
                };
            }
            else
            {
                TraceMessage.Error("CreateCompany Failed, Error: " + createCompanyResponse);
                throw new IPPException(IPPErrorCodes.unknown_error, "Error Response: " + createCompanyResponse);
            }
        }

        /// <summary>
        /// Needs both ErrorCode and PulseCheckEnabled. For example, "TRUE" with code none returns
        /// true, while "false" with code none throws IPPException carrying code none.
        /// </summary>
        private bool ParsePing(string xmlResponse)
        {
            xmlResponse = xmlResponse.Trim();
            if (xmlResponse.EndsWith("</PulseCheckResponse>", StringComparison.OrdinalIgnoreCase))
            {
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.LoadXml(xmlResponse);

                XmlNamespaceManager ns = new XmlNamespaceManager(xmlDoc.NameTable);
                ns.AddNamespace("apiv1", xmlDoc.DocumentElement.NamespaceURI);

                XmlNode errCodeNode = xmlDoc.SelectSingleNode("/apiv1:PulseCheckResponse/apiv1:ErrorCode", ns);
                XmlNode pulseCheckNode = xmlDoc.SelectSingleNode("/apiv1:PulseCheckResponse/apiv1:PulseCheckEnabled", ns);
                // A reply that has the right closing tag but lacks either node is treated as
                // malformed rather than as a service failure.
                if (errCodeNode == null || pulseCheckNode == null)
                {
                    throw new InvalidResponseException(xmlResponse);
                }

                IPPErrorCodes code = ParseIPPErrorCode(errCodeNode.InnerText, xmlResponse);
                if ((pulseCheckNode.InnerText.Equals("true", StringComparison.OrdinalIgnoreCase)) &&
                    (code == IPPErrorCodes.none))
                {
                    return true;
                }
                else
                {
                    TraceMessage.Error("IPP PulseCheck returned failure: " + xmlResponse);
                    throw new IPPException(code, "Pulse Check Enabled: " + pulseCheckNode.InnerText);
                }
            }
            else
            {
                throw new InvalidResponseException(xmlResponse);
            }
        }

        private bool ParseDoesUserExistResponse(string xmlResponse)
        {
            // The reply to this check uses the RegisterResponse root, with its error nodes in the
            // platv1 namespace.
            xmlResponse = xmlResponse.Trim();
            if (xmlResponse.EndsWith("</RegisterResponse>", StringComparison.OrdinalIgnoreCase))
            {
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.LoadXml(xmlResponse);

                XmlNamespaceManager ns = new XmlNamespaceManager(xmlDoc.NameTable);
                ns.AddNamespace("apiv1", xmlDoc.DocumentElement.NamespaceURI);
                ns.AddNamespace("platv1", IPPPlatformUrl);

                // The error code carries the answer here; there is no separate existence flag in
                // the reply.
                XmlNode errCodeNode = xmlDoc.SelectSingleNode("/apiv1:RegisterResponse/platv1:ErrorCode", ns);
                XmlNode errMessageNode = xmlDoc.SelectSingleNode("/apiv1:RegisterResponse/platv1:ErrorMessage", ns);
                if (errCodeNode == null || errMessageNode == null)
                {
                    throw new InvalidResponseException(xmlResponse);
                }

                IPPErrorCodes code = ParseIPPErrorCode(errCodeNode.InnerText, xmlResponse);
                // For example, ErrorCode "user_exists" gives true, "no_such_record" gives false,
                // and "none" falls through and throws, because a plain success code is not a valid
                // answer to this query.
                if (code == IPPErrorCodes.user_exists)
                {
                    return true;
                }
                else if (code == IPPErrorCodes.no_such_record)
                {
                    return false;
                }
                else
                {
                    TraceMessage.Error("Error in parsing DoesUserExist response. Response is: " + xmlResponse);
                    throw new IPPException(code, errMessageNode.InnerText);
                }
            }
            else
            {
                throw new InvalidResponseException(xmlResponse);
            }
        }

        /// <summary>
        /// Accepts two shapes of reply: RegisterOAuthResponse, which may be a success or an error,
        /// and PlatformResponse, which is always an error and always throws.
        /// </summary>
        private void ParseRegisterOAuthResponse(string xmlResponse, 
            out string AccessToken, out string AccessTokenSecret, out string Opaque_token)
        {
            // Out parameters must be assigned before the method can return; the empty values are
            // visible only if no exception is thrown.
            AccessToken = String.Empty;
            AccessTokenSecret = String.Empty;
            Opaque_token = String.Empty;

            xmlResponse = xmlResponse.Trim();
            if (xmlResponse.EndsWith("</RegisterOAuthResponse>", StringComparison.OrdinalIgnoreCase))
            {
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.LoadXml(xmlResponse);

                
                XmlNamespaceManager ns = new XmlNamespaceManager(xmlDoc.NameTable);
                ns.AddNamespace("apiv1", xmlDoc.DocumentElement.NamespaceURI);
                ns.AddNamespace("platv1", IPPPlatformUrl);

                XmlNode errNode = xmlDoc.SelectSingleNode("/apiv1:RegisterOAuthResponse/platv1:ErrorCode", ns);
                XmlNode errMessage = xmlDoc.SelectSingleNode("/apiv1:RegisterOAuthResponse/platv1:ErrorMessage", ns);

                if (errNode == null || errMessage == null)
                {
                    throw new InvalidResponseException(xmlResponse);
                }

                IPPErrorCodes code = ParseIPPErrorCode(errNode.InnerText, xmlResponse);
                // Tokens are read only when the code is none; any other code throws with the
                // server's ErrorMessage text.
                if (code == IPPErrorCodes.none)
                {
                    XmlNode accessTokenNode = xmlDoc.SelectSingleNode("/apiv1:RegisterOAuthResponse/apiv1:AccessToken", ns);
                    XmlNode accessTokenSecretNode = xmlDoc.SelectSingleNode("/apiv1:RegisterOAuthResponse/apiv1:AccessTokenSecret", ns);
                    XmlNode opaqueTokenNode = xmlDoc.SelectSingleNode("/apiv1:RegisterOAuthResponse/apiv1:OpaqueToken", ns);

                    // The access token and secret are mandatory, while the opaque token may be
                    // absent and then becomes an empty string.
                    if (accessTokenNode == null || accessTokenSecretNode == null)
                    {
                        TraceMessage.Error("ParseRegisterOAuthResponse IPP Error: " + xmlResponse);
                        throw new IPPException(IPPErrorCodes.unknown_error, "Server error. AccessToken not found in the response.");
                    }

                    AccessToken = accessTokenNode.InnerText;
                    AccessTokenSecret = accessTokenSecretNode.InnerText;
                    Opaque_token = opaqueTokenNode == null ? String.Empty : opaqueTokenNode.InnerText;

                    
                    return;
                }
                else
                {
                    throw new IPPException(code, errMessage.InnerText);
                }
            }
            else
            {
                // Logged before the fallback check, so every reply that is not a
                // RegisterOAuthResponse is traced, whether it is a PlatformResponse error or
                // unrecognized text.
                TraceMessage.Error("ParseRegisterOAuthResponse IPP Error: " + xmlResponse);

                // PlatformResponse carries only an error code and message, so this branch never
                // returns normally.
                if (xmlResponse.EndsWith("</PlatformResponse>", StringComparison.OrdinalIgnoreCase))
                {
                    XmlDocument xmlDoc = new XmlDocument();
                    xmlDoc.LoadXml(xmlResponse);

                    XmlNamespaceManager ns = new XmlNamespaceManager(xmlDoc.NameTable);
                    ns.AddNamespace("apiv1", xmlDoc.DocumentElement.NamespaceURI);
                    ns.AddNamespace("platv1", IPPPlatformUrl);

                    XmlNode errNode = xmlDoc.SelectSingleNode("/apiv1:PlatformResponse/platv1:ErrorCode", ns);
                    XmlNode errMessage = xmlDoc.SelectSingleNode("/apiv1:PlatformResponse/platv1:ErrorMessage", ns);
                    if (errNode == null || errMessage == null)
                    {
                        throw new InvalidResponseException(xmlResponse);
                    }

                    IPPErrorCodes code = ParseIPPErrorCode(errNode.InnerText, xmlResponse);
                    throw new IPPException(code, errMessage.InnerText);
                }
                else
                {
                    throw new InvalidResponseException(xmlResponse);
                }
            }
        }

        /// <summary>
        /// Enum.Parse here is case-sensitive: "user_exists" maps to that member, while
        /// "User_Exists" or an empty string throws ArgumentException, which becomes
        /// InvalidResponseException carrying the whole reply.
        /// </summary>
        private IPPErrorCodes ParseIPPErrorCode(string enumString, string xmlResponse)
        {
            try
            {
                return (IPPErrorCodes)Enum.Parse(typeof(IPPErrorCodes), enumString);
            }
            catch (ArgumentException)
            {
                throw new InvalidResponseException(xmlResponse);
            }
        }

        private void ParseConsumerKey(string createConsumerAPIResult)
        {
            // ParseQueryString splits on & and =, for example
            // "oauth_consumer_key=a&oauth_consumer_secret=b" gives key a and secret b; missing
            // keys come back null and are rejected below, and the key is cleared so that the next
            // call asks for a new pair.
            NameValueCollection keyValues = HttpUtility.ParseQueryString(createConsumerAPIResult);
            ConsumerKey = keyValues["oauth_consumer_key"];
            ConsumerKeySecret = keyValues["oauth_consumer_secret"];

            // Both values must be non-empty. Only ConsumerKey is reset, because Login and
            // RegisterIPPAccount test the key alone when deciding whether to call Init again.
            if (String.IsNullOrEmpty(ConsumerKey) || String.IsNullOrEmpty(ConsumerKeySecret))
            {
                TraceMessage.Error("Unable to receive consumer key from AppToken, Error: " + createConsumerAPIResult);
                ConsumerKey = String.Empty;
                throw new InvalidResponseException(createConsumerAPIResult);
            }
        }
        #endregion
    }

}
