/*
 * Covers the two Hydration calls that turn an https target into a one-time sign-in address,
 * GetHydrationURLFromIAM and its OAuth2 variant, chosen by the Hydrate helper. Tests sign up and
 * sign in through the Widget so the calls have a signed-in user; without one, or for a target that
 * isn't https, both answer "". Refusing builds a FixedServer that refuses the first IAMHydration
 * requests and answers oauth2/refresh with a fresh token, which lets the OAuth2 tests count
 * requests and refreshes to check the single refresh and retry.
 */
using IPPLogin.Utils.Hydration;
using Xunit;

public class HydrationTests : HostTest
{
    public HydrationTests(ServicesFixture services) : base(services) { }

    /// <summary>
    /// The target already has a query, so the token is appended with &amp; as the StartsWith checks
    /// expect.
    /// </summary>
    private const string Target = "https://app.example/home?page=1";
    private const string Json = "application/json; charset=utf-8";

    private string SignedInWithWidget()
    {
        string email = SignUp();
        Widget.SignIn(email);
        return email;
    }

    private static string Hydrate(bool oauth2, string target)
    {
        return oauth2 ? Hydration.GetHydrationURLFromIAMOAuth2(target) : Hydration.GetHydrationURLFromIAM(target);
    }

    /// <summary>A server whose IAMHydration refuses the first `failures` requests with `status`, then answers.</summary>
    private static FixedServer Refusing(int status, int failures)
    {
        // seen is shared by every request the server answers, but refresh requests are matched
        // first and don't advance it; with failures 1 the first IAMHydration is refused and the
        // second answered.
        int seen = 0;
        return new FixedServer(name =>
            name == "oauth2/refresh" ? new Reply("access_token=fresh", 200, "application/x-www-form-urlencoded")
            : ++seen <= failures ? new Reply("refused", status, "text/plain")
            : new Reply("{\"hydrationURL\":\"https://app.example/sso\"}", 200, Json));
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void AnswersTheTargetWithAOneTimeToken(bool oauth2)
    {
        SignedInWithWidget();

        Assert.StartsWith(Target + "&hydration_token=", Hydrate(oauth2, Target));
    }

    [Theory]
    [InlineData(false, "http://app.example/home", true)]
    [InlineData(false, "app.example/home", true)]
    [InlineData(false, Target, false)]
    [InlineData(true, "http://app.example/home", true)]
    [InlineData(true, "app.example/home", true)]
    [InlineData(true, Target, false)]
    public void AnswersEmptyForATargetThatIsNotHttpsOrWithoutSignIn(bool oauth2, string target, bool signedIn)
    {
        // The https target runs without sign-in while the http and scheme-less targets run signed
        // in, so each row has exactly one reason to answer "".
        if (signedIn)
            SignedInWithWidget();

        Assert.Equal("", Hydrate(oauth2, target));
    }

    [Fact]
    public void GetHydrationURLFromIAMSendsTheLicenseNumber()
    {
        SignedInWithWidget();
        // With failures 0 the first request is answered, and at least one recorded request must
        // carry the xoauth_license_number header with the expected number.
        using (var server = Refusing(401, 0))
        {
            Assert.Equal("https://app.example/sso", Hydration.GetHydrationURLFromIAM(Target));
            Assert.Contains(server.Hits, h => h.Headers["xoauth_license_number"] == "1111-2222-3333-444");
        }
    }

    [Fact]
    public void OAuth2RefreshesAnExpiredTokenAndRetries()
    {
        string email = SignedInWithWidget();
        string expired = Widget.Bearer(email);
        // Expiring the stored bearer makes the first hydration fail authorization, so success here
        // shows a refresh and retry, and the stored bearer then differs from the expired one.
        Services.ExpireToken(expired);

        Assert.StartsWith(Target + "&hydration_token=", Hydration.GetHydrationURLFromIAMOAuth2(Target));
        Assert.NotEqual(expired, Widget.Bearer(email));
    }

    /// <summary>
    /// With status 402 and one failure, the first IAMHydration is refused, one refresh follows and
    /// the second request succeeds: 2 requests, 1 refresh. A 500 gives null after a single request
    /// and no refresh; 401 on every request gives "" after 2 requests and 2 refreshes, with no
    /// third hydration request.
    /// </summary>
    [Theory]
    [InlineData(402, 1, "https://app.example/sso", 2, 1)]
    [InlineData(403, 1, "https://app.example/sso", 2, 1)]
    [InlineData(499, 1, "https://app.example/sso", 2, 1)]
    [InlineData(500, 1, null, 1, 0)]   // not an authorization failure: no refresh
    [InlineData(401, 99, "", 2, 2)]    // refused again after the refresh: no second retry
    public void OAuth2RefreshesAndRetriesOnceOnAnAuthorizationFailure(int status, int failures, string expected, int requests, int refreshes)
    {
        SignedInWithWidget();
        using (var server = Refusing(status, failures))
        {
            Assert.Equal(expected, Hydration.GetHydrationURLFromIAMOAuth2(Target));

            Assert.Equal(requests, server.Count("IAMHydration"));
            Assert.Equal(refreshes, server.Count("oauth2/refresh"));
        }
    }

    /// <summary>
    /// JSON under a text/plain type and HTML under the JSON type both give "", so both the content
    /// type and the body must be the expected JSON.
    /// </summary>
    [Theory]
    [InlineData("text/plain", "{\"hydrationURL\":\"https://app.example/sso\"}")]
    [InlineData(Json, "<html>busy</html>")]
    public void OAuth2AnswersEmptyForAReplyThatIsNotItsJson(string contentType, string body)
    {
        SignedInWithWidget();
        using (new FixedServer(name => new Reply(body, 200, contentType)))
            Assert.Equal("", Hydration.GetHydrationURLFromIAMOAuth2(Target));
    }
}
