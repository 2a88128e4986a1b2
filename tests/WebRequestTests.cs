/*
 * Drives OAuthWebRequestProcessor and IDSRequestResponse against the services at SERVICES_URL and
 * against a FixedServer that records each request it receives. OAuth 1 calls sign with the tokens
 * of a signed-up account. Processors built with null tokens take the OAuth 2 path and send the
 * bearer of the widget sign-in. Each case checks the reply, then inspects the single recorded hit
 * for method, headers, query and body. One case recomputes the OAuth 1 signature to compare it
 * with the one sent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using DevDefined.OAuth.Framework;
using IPPLogin.Utils.IDSBridge;
using SetUp.QIM;
using SetUp.Utils;
using Xunit;

public class WebRequestTests : HostTest
{
    public WebRequestTests(ServicesFixture services) : base(services) { }

    /// <summary>
    /// A company request body posted with the XML content type. The OAuth 1 case expects its
    /// company name echoed back, and the OAuth 2 case expects the body unchanged in the recorded
    /// hit.
    /// </summary>
    private const string CompanyXml = "<CompanyRequest xmlns=\"http://www.intuit.com/sb/cdm/v2\"><CompanyMetaData>"
        + "<QBNRegisteredCompanyName>Acme</QBNRegisteredCompanyName></CompanyMetaData></CompanyRequest>";

    private static string Url(string endpoint)
    {
        // The endpoint is appended to the variable as it stands, with no separator added.
        return Environment.GetEnvironmentVariable("SERVICES_URL") + endpoint;
    }

    private static OAuthWebRequestProcessor Processor()
    {
        // Builds a new processor from the current OAuth 1 tokens on every call; callers sign up
        // first.
        return new OAuthWebRequestProcessor(QBIdentityManager.Instance.GetOauthTokens());
    }

    private string SignedInWithWidget()
    {
        // Signs up, then signs the same email into the widget, whose bearer the OAuth 2 calls
        // send; the email is returned for matching against replies.
        string email = SignUp("Ann", "Lee");
        Widget.SignIn(email);
        return email;
    }

    /// <summary>
    /// The services stand-in answers only requests whose HMAC-SHA1 signature covers URL, query and
    /// form pairs; a FixedServer then shows what the same request carries.
    /// </summary>
    [Theory]
    [InlineData("GET", "", "plain", "<FirstName>Ann</FirstName>")]
    [InlineData("GET", "a=1&b=x%20y", "plain", "<FirstName>Ann</FirstName>")]
    [InlineData("GET", "a=1", "timeout", "<FirstName>Ann</FirstName>")]
    [InlineData("POST", "", "plain", "<ExternalRealmId>")]
    [InlineData("POST", "name=Acme&note=a%26b", "plain", "<ExternalRealmId>")]
    [InlineData("POST", "name=Acme", "timeout", "<ExternalRealmId>")]
    [InlineData("POST", CompanyXml, "xml", "<QBNRegisteredCompanyName>Acme</QBNRegisteredCompanyName>")]
    public void OAuth1RequestsAreSignedAndCarryTheirData(string method, string data, string call, string expected)
    {
        SignUp("Ann", "Lee");
        // call picks the XML post, the overload with a 5000 timeout or the plain call, so one
        // theory runs all three paths through the same assertions.
        Func<string, string> send = url => call == "xml" ? Processor().PostWebRequestForXmlContentType(url, data)
            : call == "timeout" ? Processor().SendWebRequest(url, method, data, 5000)
            : Processor().SendWebRequest(url, method, data);

        // GETs go to the user-info endpoint and POSTs to the company endpoint.
        Assert.Contains(expected, send(Url(method == "GET" ? "IPPGetUserInfo" : "CreateCompanyEndPoint")));
        using (var server = new FixedServer("<ok/>"))
        {
            send(server.Url + "echo");
            Hit hit = server.Hits.Single();
            Assert.Equal(method, hit.Method);
            Assert.StartsWith("OAuth ", hit.Headers["Authorization"]);
            // GET data travels as the query string and POST data as the body, never both.
            Assert.Equal(method == "GET" ? data : "", hit.Query);
            Assert.Equal(method == "GET" ? "" : data, hit.Body);
            if (call == "xml")
                Assert.Equal("text/xml", hit.Headers["Content-Type"]);
        }
    }

    [Theory]
    [InlineData("PUT", "name=Acme", false)]
    [InlineData("DELETE", "", true)]
    public void OAuth1SignsWithTheVerbItSends(string method, string data, bool timeout)
    {
        SignUp();
        var credentials = QBIdentityManager.Instance.GetOauthTokens();
        using (var server = new FixedServer("<ok/>"))
        {
            string url = server.Url + "echo";
            Assert.Equal("<ok/>", timeout ? Processor().SendWebRequest(url, method, data, 5000) : Processor().SendWebRequest(url, method, data));

            Hit hit = server.Hits.Single();
            // Strips the OAuth prefix and splits the header on commas. Each pair is split on its
            // first equals sign only, then its value is unquoted and unescaped into a
            // name-to-value map.
            var oauth = hit.Headers["Authorization"].Substring("OAuth ".Length).Split(',').Select(p => p.Split(new[] { '=' }, 2))
                .ToDictionary(p => p[0].Trim(), p => Uri.UnescapeDataString(p[1].Trim('"')));
            string signature = oauth["oauth_signature"];
            // The signature is not part of what it signs, so it is removed before recomputing.
            oauth.Remove("oauth_signature");
            Assert.Equal(method, hit.Method);
            // Recomputing over the recorded verb, the URL, the OAuth pairs and the body pairs with
            // both secrets must give the sent signature. That holds only if PUT and DELETE were
            // signed as sent.
            Assert.Equal(signature, OAuthSigner.Sign(hit.Method, new Uri(url), oauth.Concat(OAuthSigner.ParsePairs(hit.Body)), credentials.ConsumerKeySecret, credentials.AccessKeySecret));
        }
    }

    [Fact]
    public void OAuth2GetAnswersForTheWidgetSignedInUser()
    {
        string email = SignedInWithWidget();
        var status = (HttpStatusCode)0;

        // No OAuth 1 tokens are given. The status starts at 0, and a successful reply sets it to
        // OK.
        string reply = new OAuthWebRequestProcessor(null).SendWebRequest(Url("oauth2/userinfo"), "GET", "", new Dictionary<string, string>(), ref status);

        Assert.Equal(HttpStatusCode.OK, status);
        Assert.Contains(email, reply);
    }

    [Theory]
    [InlineData(false)]   // no widget sign-in: no OAuth 2 header, an empty answer
    [InlineData(true)]    // the token expired: the service's 401 comes through
    public void OAuth2LeavesTheStatusWhenItGetsNoAnswer(bool expired)
    {
        if (expired)
            Services.ExpireToken(Widget.Bearer(SignedInWithWidget()));
        var status = (HttpStatusCode)0;
        Func<string> send = () => new OAuthWebRequestProcessor(null).SendWebRequest(Url("oauth2/userinfo"), "GET", "", new Dictionary<string, string>(), ref status);

        if (expired)
            Assert.Equal(HttpStatusCode.Unauthorized, ((HttpWebResponse)Assert.Throws<WebException>(() => send()).Response).StatusCode);
        else
            Assert.Equal("", send());
        // In both failure cases the status keeps its initial 0. No sign-in gives an empty answer,
        // and an expired token gives a 401 thrown as a WebException.
        Assert.Equal((HttpStatusCode)0, status);
    }

    [Theory]
    [InlineData(false, "POST", "name=Acme")]
    [InlineData(false, "GET", "a=1")]
    [InlineData(true, "POST", "name=Acme")]
    [InlineData(true, "GET", "a=1")]
    public void OAuth2SendsOneRequestWithTheHeadersAndTheData(bool timeout, string method, string data)
    {
        string bearer = Widget.Bearer(SignedInWithWidget());
        var headers = new Dictionary<string, string> { { "intuit_realmid", "4242" } };
        using (var server = new FixedServer("<ok/>"))
        {
            var processor = new OAuthWebRequestProcessor(null);
            var status = (HttpStatusCode)0;
            string reply = timeout ? processor.SendWebRequestOAuth2(server.Url + "echo", method, data, 5000)
                : processor.SendWebRequest(server.Url + "echo", method, data, headers, ref status);

            Assert.Equal("<ok/>", reply);
            Hit hit = server.Hits.Single();
            Assert.Equal(method, hit.Method);
            Assert.Equal("Bearer " + bearer, hit.Headers["Authorization"]);
            // The timeout overload takes no header dictionary, so the realm header must be absent
            // there.
            Assert.Equal(timeout ? null : "4242", hit.Headers["intuit_realmid"]);
            Assert.Equal(method == "GET" ? data : "", hit.Query);
            Assert.Equal(method == "GET" ? "" : data, hit.Body);
        }
    }

    [Fact]
    public void OAuth2WithATimeoutLetsTheRefusalThrough()
    {
        string email = SignedInWithWidget();
        var processor = new OAuthWebRequestProcessor(null);
        Assert.Contains(email, processor.SendWebRequestOAuth2(Url("oauth2/userinfo"), "GET", "", 5000));

        Services.ExpireToken(Widget.Bearer(email));
        // Once the bearer has expired, the same processor throws instead of returning an empty
        // string.
        var ex = Assert.Throws<WebException>(() => processor.SendWebRequestOAuth2(Url("oauth2/userinfo"), "GET", "", 5000));

        Assert.Equal(HttpStatusCode.Unauthorized, ((HttpWebResponse)ex.Response).StatusCode);
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]   // the overload with headers goes the OAuth 2 way too
    public void OAuth2XmlPostSendsTheBearerTheHeadersAndTheBody(bool headersOverload)
    {
        string bearer = Widget.Bearer(SignedInWithWidget());
        var headers = new Dictionary<string, string> { { "intuit_realmid", "4242" } };
        using (var server = new FixedServer("<ok/>"))
        {
            var processor = new OAuthWebRequestProcessor(null);
            // Both overloads must produce the same request: the bearer, the realm header, the XML
            // content type and the unchanged body.
            string reply = headersOverload ? processor.PostWebRequestForXmlContentType(server.Url + "Company", CompanyXml, headers)
                : processor.PostWebRequestForXmlContentTypeOAuth2(server.Url + "Company", CompanyXml, headers);

            Assert.Equal("<ok/>", reply);
            Hit hit = server.Hits.Single();
            Assert.Equal("POST", hit.Method);
            Assert.Equal("text/xml", hit.Headers["Content-Type"]);
            Assert.Equal("Bearer " + bearer, hit.Headers["Authorization"]);
            Assert.Equal("4242", hit.Headers["intuit_realmid"]);
            Assert.Equal(CompanyXml, hit.Body);
        }
    }

    [Fact]
    public void GetWebResponseAnswersUnusedSignedOutThenOkThenTheRefusal()
    {
        string body;
        // Before any widget sign-in there is no bearer, and the status is Unused. After expiry the
        // status is Unauthorized with an empty body, and a malformed address gives some status
        // other than OK.
        Assert.Equal(HttpStatusCode.Unused, IDSRequestResponse.GetWebResponse(Url("oauth2/userinfo"), out body));

        string email = SignedInWithWidget();
        Assert.Equal(HttpStatusCode.OK, IDSRequestResponse.GetWebResponse(Url("oauth2/userinfo"), out body));
        Assert.Contains(email, body);

        Services.ExpireToken(Widget.Bearer(email));
        Assert.Equal(HttpStatusCode.Unauthorized, IDSRequestResponse.GetWebResponse(Url("oauth2/userinfo"), out body));
        Assert.Equal("", body);
        Assert.NotEqual(HttpStatusCode.OK, IDSRequestResponse.GetWebResponse("not an address", out body));
    }

    [Fact]
    public void GetWebResponseSendsTheLicenseNumber()
    {
        SignedInWithWidget();
        using (var server = new FixedServer("{}"))
        {
            string body;
            Assert.Equal(HttpStatusCode.OK, IDSRequestResponse.GetWebResponse(server.Url + "ids", out body));

            Assert.Equal("{}", body);
            // Contains rather than Single allows more than one recorded hit; at least one of them
            // must carry the license number header.
            Assert.Contains(server.Hits, h => h.Headers["xoauth_license_number"] == "1111-2222-3333-444");
        }
    }
}
