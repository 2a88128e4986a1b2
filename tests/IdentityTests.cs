/*
 * Checks QBIdentityManager's stored identity: a primary and a secondary account slot, each with
 * user id, tokens, opaque token, auth id and names, and the IsSecondaryAccountToBeUsed flag that
 * picks which slot LoginAs writes and the getters read. Accounts are made through SignUp against
 * the fixture services, and some tests overwrite the stored record with SaveOAuthDetails to tell a
 * cached value from one fetched again. LogOff, RemoveUserIdentityInformation and
 * PredictTokenExpiry.ResetIPPLogin are checked for which slot and which cached data they clear.
 */
using System;
using System.IO;
using System.Linq;
using HostStubs;
using ROAHelper.Model;
using ROAHelper.Utils;
using SetUp.IPPAPIs;
using SetUp.IPPCommonTypes;
using SetUp.QIM;
using SetUp.Utils;
using Xunit;

public class IdentityTests : HostTest
{
    public IdentityTests(ServicesFixture services) : base(services) { }

    private static QBIdentityManager Qim { get { return QBIdentityManager.Instance; } }

    /// <summary>
    /// "1" selects the secondary slot and "0" the primary; every later identity read follows the
    /// value set last.
    /// </summary>
    private static void Secondary(bool on)
    {
        State("IsSecondaryAccountToBeUsed", on ? "1" : "0");
    }

    [Fact]
    public void CreateIPPAccountSavesTheSignedInAccount()
    {
        string email = SignUp("Ann", "Lee");

        Assert.Equal(email, QBIdentityManager.Instance.GetCurrentIAMUser());
        Assert.Equal("Ann", QBIdentityManager.Instance.GetFirstName());
        Assert.NotNull(QBIdentityManager.Instance.GetOauthTokens());
    }

    [Fact]
    public void LoginAndGetOAuthTokensSavesTheAccountWithItsProfile()
    {
        string email = "ann." + Guid.NewGuid().ToString("N") + "@example.com";
        Qim.CreateIPPAccount(new RegisterIPPAccountRequest { UserID = email, Password = "secret123", FirstName = "Ann", LastName = "Lee" });
        File.Delete(HostState.StatePath + ".identity");   // signed up elsewhere: nothing stored here
        // Reloads with the identity file gone, so the login itself must fetch the names and the
        // opaque token.
        Qim.LoadUserInfoFromDB();

        Assert.True(IPPOperationMgr.IPPinstance.LoginAndGetOAuthTokens(email, "secret123"));

        Assert.Equal(email, Qim.GetCurrentIAMUser());
        Assert.Equal("Ann Lee", Qim.GetFirstName() + " " + Qim.GetLastName());
        Assert.NotEmpty(Qim.GetOpaqueToken());
        // Creating a company proves the tokens saved by the login are the ones requests are signed
        // with.
        IPPOperationMgr.IPPinstance.CreateIPPCompany("Acme Books", false);   // signed with the new tokens
        Assert.NotEmpty(IPPOperationMgr.IPPinstance.IppRealmId);
    }

    [Fact]
    public void ARefusedLoginThrowsAndKeepsTheStoredAccount()
    {
        string email = SignUp();
        string accessKey = Qim.GetOauthTokens().AccessKey;

        // A wrong password surfaces as invalid_login and must not overwrite the stored tokens.
        var ex = Assert.Throws<IPPException>(() => IPPOperationMgr.IPPinstance.LoginAndGetOAuthTokens(email, "wrong"));

        Assert.Equal(IPPErrorCodes.invalid_login, ex.errorCode);
        Assert.Equal(accessKey, Qim.GetOauthTokens().AccessKey);
    }

    [Fact]
    public void LoginAsKeepsCachedNamesOnlyForTheSameUser()
    {
        string bob = SignUp("Bob", "Ray");
        string ann = SignUp("Ann", "Lee");
        // Replaces Ann's cached names with Annie L while keeping her tokens, so the next read
        // shows whether the profile was fetched again.
        Qim.SaveOAuthDetails(new OIIUserInfo { UserId = ann, FName = "Annie", LName = "L" }, Qim.GetOauthTokens());

        Qim.LoginAs(ann, "secret123");
        Assert.Equal("Annie L", Qim.GetFirstName() + " " + Qim.GetLastName());   // no profile request

        // Switching to another user drops the cached names and loads Bob's own profile.
        Qim.LoginAs(bob, "secret123");
        Assert.Equal("Bob Ray", Qim.GetFirstName() + " " + Qim.GetLastName());
    }

    [Fact]
    public void TheSecondaryFlagSwitchesLoginAsAndTheReadsToTheSecondarySlot()
    {
        string bob = SignUp("Bob", "Ray");
        string ann = SignUp("Ann", "Lee");
        // Kept to prove later that the secondary login left the primary slot untouched.
        string annKey = Qim.GetOauthTokens().AccessKey, annOpaque = Qim.GetOpaqueToken();

        // With the flag on, LoginAs fills the secondary slot: user, tokens and opaque token come
        // from Bob's login, while the names are still read from the primary slot.
        Secondary(true);
        string bobKey = Qim.LoginAs(bob, "secret123").AccessKey;
        Assert.Equal(bob, Qim.GetCurrentIAMUser());
        Assert.Equal(bob, Qim.GetSecondaryIAMUser());
        Assert.Equal(bobKey, Qim.GetOauthTokens().AccessKey);
        Assert.NotEmpty(Qim.GetOpaqueToken());
        Assert.NotEqual(annOpaque, Qim.GetOpaqueToken());
        Assert.Equal("Ann", Qim.GetFirstName());   // the primary profile is untouched

        Secondary(false);
        Assert.Equal(ann, Qim.GetCurrentIAMUser());
        Assert.Equal(annKey, Qim.GetOauthTokens().AccessKey);
        Assert.Equal(annOpaque, Qim.GetOpaqueToken());
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void LogOffDropsOnlyTheSelectedSlotsTokens(bool secondary)
    {
        string bob = SignUp("Bob", "Ray");
        string ann = SignUp("Ann", "Lee");
        Secondary(true);
        Qim.LoginAs(bob, "secret123");

        // Ann is in the primary slot and Bob in the secondary; LogOff clears tokens only in the
        // selected slot, which keeps its user id, while the other slot keeps its tokens.
        Secondary(secondary);
        Qim.LogOff();

        Assert.Null(Qim.GetOauthTokens());
        Assert.Equal(secondary ? bob : ann, Qim.GetCurrentIAMUser());
        Secondary(!secondary);
        Assert.NotNull(Qim.GetOauthTokens());
    }

    [Fact]
    public void RemoveUserIdentityInformationForgetsThePrimaryAccount()
    {
        SignUp();

        // Clears the primary user id and tokens, so the primary account no longer counts as set
        // up.
        Qim.RemoveUserIdentityInformation();

        Assert.False(Qim.IsPrimaryAccountSetup());
        Assert.True(string.IsNullOrEmpty(Qim.GetCurrentIAMUser()));
        Assert.Null(Qim.GetOauthTokens());
    }

    [Theory]
    [InlineData(null, true)]
    [InlineData("1", false)]
    public void ResetIPPLoginSignsOutAndClearsTheCacheUnlessTheProfileSaysNot(string dontClear, bool cleared)
    {
        string email = SignUp();
        Widget.SignIn(email);
        // Seeded so the test can see ResetIPPLogin empty the cached realm id.
        ESIUtility.cachedRealmId = "4242";
        // null leaves the setting unset, which clears the cache; "1" keeps it, and the two host
        // cache calls are then absent from the log.
        State("profile.Platform.DontClearCacheOnSignout", dontClear);

        PredictTokenExpiry.ResetIPPLogin(email);

        // In both cases the widget bearer, the primary account and its tokens are gone.
        Assert.Null(Widget.Bearer(email));
        Assert.False(Qim.IsPrimaryAccountSetup());
        Assert.Null(Qim.GetOauthTokens());
        Assert.Equal("", ESIUtility.cachedRealmId);
        Assert.Equal(cleared, Log().Contains("InternetSetOption:42"));
        Assert.Equal(cleared, Log().Contains("AppShellClearCache:"));
    }

    [Fact]
    public void ReadsTheSignedInIdentity()
    {
        string email = SignUp("Ann", "Lee");
        var creds = Widget.SignIn(email);
        // GetQBInstalledEmailId is static and answers the host's value, not the signed-in account.
        State("GetQBInstalledEmailId", "installed@example.com");

        Assert.True(Qim.IsPrimaryAccountSetup());
        Assert.Equal(creds.AccessKey, Qim.GetOauthTokens().AccessKey);
        Assert.Equal("Ann Lee", Qim.GetFirstName() + " " + Qim.GetLastName());
        Assert.Equal(creds.AuthId, Qim.GetUserAuthID());
        Assert.Equal(email, Qim.GetIAMUserEmailID());
        Assert.Equal("installed@example.com", QBIdentityManager.GetQBInstalledEmailId());
    }

    [Fact]
    public void GetOauthTokensFetchesMissingNamesFromTheProfile()
    {
        string email = SignUp("Ann", "Lee");
        // Stores a record with only the user id, dropping the names.
        Qim.SaveOAuthDetails(new OIIUserInfo { UserId = email }, Qim.GetOauthTokens());
        Assert.True(string.IsNullOrEmpty(Qim.GetFirstName()));

        // Reading the tokens while a name is missing triggers the profile lookup that restores
        // both names.
        Assert.NotNull(Qim.GetOauthTokens());

        Assert.Equal("Ann Lee", Qim.GetFirstName() + " " + Qim.GetLastName());
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void GetUserAuthIDLooksUpAMissingIdAndCachesItInTheSelectedSlot(bool secondary)
    {
        string bob = SignUp("Bob", "Ray");
        string bobAuth = Widget.SignIn(bob).AuthId;
        string ann = SignUp("Ann", "Lee");
        string annAuth = Widget.SignIn(ann).AuthId;
        // Both users signed in through the widget first, so each has an auth id the lookup can
        // find.
        string user = secondary ? bob : ann, userAuth = secondary ? bobAuth : annAuth;
        Secondary(secondary);
        Qim.LoginAs(user, "secret123");   // stores the account without its auth id

        Assert.Equal(userAuth, Qim.GetUserAuthID());
        // Signs the user out of the widget, so a second lookup could not succeed.
        IUSHelper.SignOut(new IUSOptions(user));
        Assert.Equal(userAuth, Qim.GetUserAuthID());   // cached: no lookup possible now
        // The primary slot answers Ann's auth id in both cases, so the secondary lookup never
        // landed in it.
        Secondary(false);
        Assert.Equal(annAuth, Qim.GetUserAuthID());
    }
}
