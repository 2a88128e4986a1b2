/*
 * Feeds IPPAPIsConsumer fixed service answers through IPPOperationMgr and checks how each answer
 * is classified. A well-formed answer with a readable error code surfaces as IPPException carrying
 * that code, while one the parser won't accept surfaces as InvalidResponseException. The constants
 * assemble the XML bodies from three namespaces, the platform ErrorMessage element and the token
 * pair. Login tests also check that a failure leaves no primary account stored, and the company
 * test that no realm is saved.
 */
using System;
using SetUp.IPPAPIs;
using SetUp.IPPCommonTypes;
using SetUp.QIM;
using Xunit;

/// <summary>IPPAPIsConsumer's reading of the services' answers, each test against a FixedServer.</summary>
public class ConsumerParsingTests : HostTest
{
    public ConsumerParsingTests(ServicesFixture services) : base(services) { }

    /// <summary>
    /// Answers are told apart by namespace: Api on the response roots, Plat on ErrorCode and
    /// ErrorMessage, Cdm on the company REST answer.
    /// </summary>
    private const string Api = " xmlns=\"http://quickbooks.intuit.com/api/v1\"";
    private const string Plat = " xmlns=\"http://platform.intuit.com/api/v1\"";
    private const string Cdm = " xmlns=\"http://www.intuit.com/sb/cdm/v2\"";
    private const string Message = "<ErrorMessage" + Plat + ">text</ErrorMessage>";
    private const string Tokens = "<AccessToken>a</AccessToken><AccessTokenSecret>b</AccessTokenSecret>";

    private static IPPOperationMgr Ipp { get { return IPPOperationMgr.IPPinstance; } }

    /// <summary>call throws IPPException with code, or InvalidResponseException when code is null.</summary>
    private static void Fails(Action call, string code)
    {
        // A null code means the answer must be rejected as unreadable, not reported as a service
        // error.
        if (code == null)
            Assert.Throws<InvalidResponseException>(call);
        else
            Assert.Equal(code, Assert.Throws<IPPException>(call).errorCode.ToString());
    }

    [Fact]
    public void PingIPPHealthAndCheckUsrExistsAskTheService()
    {
        string email = SignUp();

        // Against the fixture services an unknown address is a plain false, not an exception.
        Assert.True(Ipp.PingIPPHealth());
        Assert.True(Ipp.CheckUsrExists(email));
        Assert.False(Ipp.CheckUsrExists("nobody@example.com"));
    }

    /// <summary>
    /// ErrorCode none with PulseCheckEnabled false still throws with code none, and unknown_error
    /// is reported as its code; the code down, a missing PulseCheckEnabled or an HTML page are all
    /// unreadable.
    /// </summary>
    [Theory]
    [InlineData("<PulseCheckResponse" + Api + "><ErrorCode>none</ErrorCode><PulseCheckEnabled>false</PulseCheckEnabled></PulseCheckResponse>", "none")]
    [InlineData("<PulseCheckResponse" + Api + "><ErrorCode>unknown_error</ErrorCode><PulseCheckEnabled>TRUE</PulseCheckEnabled></PulseCheckResponse>", "unknown_error")]
    [InlineData("<PulseCheckResponse" + Api + "><ErrorCode>down</ErrorCode><PulseCheckEnabled>true</PulseCheckEnabled></PulseCheckResponse>", null)]
    [InlineData("<PulseCheckResponse" + Api + "><ErrorCode>none</ErrorCode></PulseCheckResponse>", null)]
    [InlineData("<html>Service Unavailable</html>", null)]
    public void PingIPPHealthThrowsForAnyAnswerButHealthy(string body, string code)
    {
        using (new FixedServer(body))
            Fails(() => Ipp.PingIPPHealth(), code);
    }

    /// <summary>
    /// invalid_login with a namespaced ErrorCode and a message is reported as that code;
    /// user_exists is unreadable without the message, without the platform namespace on ErrorCode,
    /// or with different letter case.
    /// </summary>
    [Theory]
    [InlineData("<RegisterResponse" + Api + "><ErrorCode" + Plat + ">invalid_login</ErrorCode>" + Message + "</RegisterResponse>", "invalid_login")]
    [InlineData("<RegisterResponse" + Api + "><ErrorCode" + Plat + ">user_exists</ErrorCode></RegisterResponse>", null)]
    [InlineData("<RegisterResponse" + Api + "><ErrorCode>user_exists</ErrorCode>" + Message + "</RegisterResponse>", null)]
    [InlineData("<RegisterResponse" + Api + "><ErrorCode" + Plat + ">User_Exists</ErrorCode>" + Message + "</RegisterResponse>", null)]
    public void CheckUsrExistsThrowsForAnAnswerOtherThanFoundOrNotFound(string body, string code)
    {
        using (new FixedServer(body))
            Fails(() => Ipp.CheckUsrExists("ann@example.com"), code);
    }

    /// <summary>
    /// RegisterOAuthResponse with code none but no AccessToken is reported as unknown_error;
    /// expired_token without tokens, or tokens without an ErrorCode, are unreadable.
    /// PlatformResponse is read for its code only with the message present, and a LoginResponse
    /// root is refused even when it carries tokens.
    /// </summary>
    [Theory]
    [InlineData("<RegisterOAuthResponse" + Api + "><ErrorCode" + Plat + ">none</ErrorCode>" + Message + "<AccessTokenSecret>b</AccessTokenSecret></RegisterOAuthResponse>", "unknown_error")]
    [InlineData("<RegisterOAuthResponse" + Api + "><ErrorCode" + Plat + ">expired_token</ErrorCode>" + Message + "</RegisterOAuthResponse>", null)]
    [InlineData("<RegisterOAuthResponse" + Api + ">" + Tokens + "</RegisterOAuthResponse>", null)]
    [InlineData("<PlatformResponse" + Api + "><ErrorCode" + Plat + ">invalid_login</ErrorCode>" + Message + "</PlatformResponse>", "invalid_login")]
    [InlineData("<PlatformResponse" + Api + "><ErrorCode" + Plat + ">invalid_login</ErrorCode></PlatformResponse>", null)]
    [InlineData("<LoginResponse" + Api + "><ErrorCode" + Plat + ">none</ErrorCode>" + Message + Tokens + "</LoginResponse>", null)]
    public void LoginThrowsAndStoresNothingUnlessTheAnswerCarriesTheAccessToken(string body, string code)
    {
        using (new FixedServer(body))
            Fails(() => Ipp.LoginAndGetOAuthTokens("ann@example.com", "secret123"), code);

        // Whatever the failure, nothing is saved as the primary account.
        Assert.False(QBIdentityManager.Instance.IsPrimaryAccountSetup());
    }

    [Fact]
    public void LoginThrowsWhenInitGivesNoConsumerSecret()
    {
        string login = "<RegisterOAuthResponse" + Api + "><ErrorCode" + Plat + ">none</ErrorCode>" + Message + Tokens + "</RegisterOAuthResponse>";
        // Init answers with only oauth_consumer_key, so the consumer secret is missing and login
        // fails as unreadable although the login answer itself is complete.
        using (new FixedServer(name => name == "InitEndPoint" ? new Reply("oauth_consumer_key=k", 200, "application/x-www-form-urlencoded") : new Reply(login)))
            Fails(() => Ipp.LoginAndGetOAuthTokens("ann@example.com", "secret123"), null);
    }

    [Fact]
    public void LoginSucceedsWithoutOpaqueTokenAndWithoutProfile()
    {
        string login = "<RegisterOAuthResponse" + Api + "><ErrorCode" + Plat + ">none</ErrorCode>" + Message + Tokens + "</RegisterOAuthResponse>";
        string profile = "<UserResponse" + Api + "><ErrorCode>no_such_record</ErrorCode></UserResponse>";
        // Init gets Reply.Consumer, login the full answer, and every other endpoint the profile
        // answer with no_such_record; neither the missing profile nor the absent opaque token
        // stops the login.
        using (new FixedServer(name => name == "InitEndPoint" ? Reply.Consumer : new Reply(name == "LoginEndPoint" ? login : profile)))
            Assert.True(Ipp.LoginAndGetOAuthTokens("ann@example.com", "secret123"));

        var qim = QBIdentityManager.Instance;
        Assert.Equal("ann@example.com", qim.GetCurrentIAMUser());
        // Access key a comes from the login answer and consumer key k from the init reply; the
        // opaque token is stored as "" and no first name is saved.
        Assert.Equal("a", qim.GetOauthTokens().AccessKey);
        Assert.Equal("k", qim.GetOauthTokens().ConsumerKey);
        Assert.Equal("", qim.GetOpaqueToken());
        Assert.True(string.IsNullOrEmpty(qim.GetFirstName()));
    }

    /// <summary>
    /// A company answer without a realm id, or an HTML page, is reported as unknown_error rather
    /// than as unreadable.
    /// </summary>
    [Theory]
    [InlineData("<RestResponse" + Cdm + "><CompaniesMetaData><CompanyMetaData><QBNRegisteredCompanyName>Acme</QBNRegisteredCompanyName></CompanyMetaData></CompaniesMetaData></RestResponse>")]
    [InlineData("<html>Service Unavailable</html>")]
    public void CreateIPPCompanyThrowsAndSavesNoRealmWithoutARealmInTheAnswer(string body)
    {
        SignUp();
        using (new FixedServer(body))
            Fails(() => Ipp.CreateIPPCompany("Acme", false), "unknown_error");

        // After the failure no realm is saved and the in-memory realm stays "".
        Assert.Null(StateOf("RealmToBeUsedForSetup"));
        Assert.Equal("", Ipp.IppRealmId);
    }
}
