/*
 * Exercises IPPOperationMgr's company flow on the shared IPPinstance: a company is created on the
 * service, its realm is remembered in host state under RealmToBeUsedForSetup, and sync is then
 * started now or at file open. CreateIPPCompany either reuses a saved realm or asks the service
 * with the signed-in credentials, so each test first signs up or seeds a saved realm. Sync is
 * recorded in SyncStarted as the mode and the realm joined by a colon, and only when
 * IsStartSyncChecked was set before the start call. ResetIPPOpsMgr and CancelLogin are checked for
 * what they clear and what survives.
 */
using SetUp.IPPAPIs;
using SetUp.QIM;
using Xunit;

public class CompanyTests : HostTest
{
    public CompanyTests(ServicesFixture services) : base(services) { }

    /// <summary>
    /// Every test drives the same singleton, so a realm or sync choice set by one call is what the
    /// next call in the test sees.
    /// </summary>
    private static IPPOperationMgr Ipp { get { return IPPOperationMgr.IPPinstance; } }

    [Fact]
    public void CreateIPPCompanySavesTheNewRealmAndSyncStartsNowWithIt()
    {
        SignUp();

        Assert.True(Ipp.CreateIPPCompany("Acme Books", false));
        string realm = Ipp.IppRealmId;
        // The choice must be set before the start call; SyncDoesNotStartUnlessTheUserChoseIt shows
        // that nothing is recorded without it.
        Ipp.IsStartSyncChecked = true;
        Ipp.StartSetupForCompanyFileAtNow();

        Assert.NotEmpty(realm);
        Assert.Equal("Acme Books", Ipp.GetCompResponse().QBNRegisteredCompanyName);
        // The realm saved for setup is the one the service returned, and the sync record is "Now:"
        // plus that realm, e.g. realm 123 gives "Now:123".
        Assert.Equal(realm, StateOf("RealmToBeUsedForSetup"));
        Assert.Equal("Now:" + realm, StateOf("SyncStarted"));
    }

    [Fact]
    public void CreateIPPCompanyReusesTheSavedRealmWithoutAskingTheService()
    {
        State("RealmToBeUsedForSetup", "4242");   // not signed in: a service call would throw

        // With a saved realm the service is never asked, so IppRealmId becomes the saved 4242 and
        // the file-open start records "AtFileOpen:4242".
        Ipp.CreateIPPCompany("Acme Books", false);
        Ipp.IsStartSyncChecked = true;
        Ipp.StartSetupForCompanyFileAtFileOpen();

        Assert.Equal("4242", Ipp.IppRealmId);
        Assert.Equal("AtFileOpen:4242", StateOf("SyncStarted"));
    }

    [Fact]
    public void ARepeatedCreateIPPCompanyKeepsTheFirstCompany()
    {
        SignUp();
        Ipp.CreateIPPCompany("Acme Books", false);
        string realm = Ipp.IppRealmId;

        // The second call must find the realm saved by the first rather than create another
        // company.
        Ipp.CreateIPPCompany("Acme Books", false);

        Assert.Equal(realm, Ipp.IppRealmId);
        Assert.Equal("Acme Books", Ipp.GetCompResponse().QBNRegisteredCompanyName);
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void SyncDoesNotStartUnlessTheUserChoseIt(bool atFileOpen)
    {
        State("RealmToBeUsedForSetup", "4242");
        Ipp.CreateIPPCompany("Acme Books", false);

        // Both start modes run with IsStartSyncChecked untouched, which the reset test shows to be
        // false.
        if (atFileOpen)
            Ipp.StartSetupForCompanyFileAtFileOpen();
        else
            Ipp.StartSetupForCompanyFileAtNow();

        Assert.Null(StateOf("SyncStarted"));
    }

    [Fact]
    public void ResetIPPOpsMgrClearsTheFlowButKeepsTheSignInForANewCompany()
    {
        SignUp();
        Ipp.CreateIPPCompany("First", false);
        string first = Ipp.IppRealmId;
        Ipp.IsStartSyncChecked = true;

        // Reset empties the realm to "" and switches the sync choice off but leaves the
        // credentials, so the second create can still reach the service.
        Ipp.ResetIPPOpsMgr();
        Assert.Equal("", Ipp.IppRealmId);
        Assert.False(Ipp.IsStartSyncChecked);
        State("RealmToBeUsedForSetup", null);   // another company file
        // The true argument is the sample-file flag, read back as IsSampleFile.
        Ipp.CreateIPPCompany("Second", true);

        Assert.NotEqual(first, Ipp.IppRealmId);
        Assert.Equal("Second", Ipp.GetCompResponse().QBNRegisteredCompanyName);
        Assert.True(Ipp.GetCompResponse().IsSampleFile);
    }

    [Fact]
    public void CancelLoginDropsTheSyncChoiceAndCredentialsUntilTheStoredOnesAreReloaded()
    {
        SignUp();
        Ipp.IsStartSyncChecked = true;

        // CancelLogin drops the sync choice and the in-memory credentials; SetoAuthCredentials
        // reloads them from QBIdentityManager, after which service calls work again.
        Ipp.CancelLogin();
        Assert.False(Ipp.IsStartSyncChecked);
        Assert.Null(Ipp.GetoAuthCredentials());
        Ipp.SetoAuthCredentials();

        Assert.Equal(QBIdentityManager.Instance.GetOauthTokens().AccessKey, Ipp.GetoAuthCredentials().AccessKey);
        Ipp.CreateIPPCompany("Acme Books", false);
        Assert.NotEmpty(Ipp.IppRealmId);
    }
}
