/*
 * Tests ESIUtility's realm handling, whose work runs on BackgroundWorkers and reports back through
 * the caller's SynchronizationContext. HostThread is that context: it queues posted completion
 * handlers, and Run drains them on the test thread until no worker is still counted, so each test
 * sees the finished flow. RealmTests follows UpdateCompanyDataToCloudAsync and
 * updatePaymentsRealmtoCore through host state and the log: whether a realm given as input, held
 * by IPPOperationMgr, reused from a legacy backup or created through IUSIntegrator ends up written
 * to the file and saved for setup, and which source is recorded. AccessRequestTests covers the
 * account-maintenance access request offered once a realm is written.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using IUSIntegrator;
using ROAHelper;
using ROAHelper.Model;
using SetUp.IPPAPIs;
using SetUp.Utils;
using Xunit;

/// <summary>
/// The host's UI thread: ESIUtility's BackgroundWorkers post their completion handlers here, and
/// Run executes them on the test thread, in order, until no worker is left.
/// </summary>
sealed class HostThread : SynchronizationContext
{
    /// <summary>
    /// Completion handlers posted by workers, run later by Run in arrival order on the test thread.
    /// </summary>
    private readonly BlockingCollection<Action> posted = new BlockingCollection<Action>();
    /// <summary>
    /// Asynchronous operations started and not yet completed; BackgroundWorker reports these
    /// through OperationStarted and OperationCompleted on the context it captured.
    /// </summary>
    private int running;

    public override void Post(SendOrPostCallback d, object state) { posted.Add(() => d(state)); }
    /// <summary>
    /// Send runs the callback at once on the calling thread instead of queuing it.
    /// </summary>
    public override void Send(SendOrPostCallback d, object state) { d(state); }
    public override void OperationStarted() { Interlocked.Increment(ref running); }
    public override void OperationCompleted() { Interlocked.Decrement(ref running); }
    /// <summary>
    /// Returns this same instance so any copy taken for an operation posts into this queue and
    /// updates this counter.
    /// </summary>
    public override SynchronizationContext CreateCopy() { return this; }

    public static void Run(Action start)
    {
        // The previous context is restored in finally, so a failing test doesn't leave later tests
        // posting into this queue.
        var previous = Current;
        var host = new HostThread();
        // Must be set before start so workers created inside it capture this context.
        SetSynchronizationContext(host);
        try
        {
            start();
            // The deadline restarts after every handler, so it bounds the wait between handlers,
            // not the whole run; a worker still counted with nothing posted for 10 s fails the
            // test instead of hanging it.
            DateTime deadline = DateTime.UtcNow.AddSeconds(10);
            Action next;
            while (true)
            {
                bool idle = Volatile.Read(ref host.running) == 0;   // read before the queue: a worker posts, then completes
                // Waits up to 20 ms for a handler; the loop returns only when nothing arrived and
                // the counter was already zero before the wait.
                if (host.posted.TryTake(out next, 20))
                {
                    next();
                    deadline = DateTime.UtcNow.AddSeconds(10);
                }
                else if (idle)
                    return;
                else
                    Assert.True(DateTime.UtcNow < deadline, "a background worker did not finish within 10 s");
            }
        }
        finally
        {
            SetSynchronizationContext(previous);
        }
    }
}

public class RealmTests : HostTest
{
    public RealmTests(ServicesFixture services) : base(services) { }

    private static string Created()
    {
        // Substring(26) drops the 26-character prefix "IUSIntegrator.CreateRealm:", leaving the
        // created realm; SingleOrDefault gives null when no realm was created and throws if two
        // were.
        return Log().Where(l => l.StartsWith("IUSIntegrator.CreateRealm:")).Select(l => l.Substring(26)).SingleOrDefault();
    }

    [Fact]
    public void InputRealmIsWrittenToTheFileAndKept()
    {
        Widget.SignIn(SignUp());

        // An input realm with true is written to the file, saved for setup, and its source
        // recorded.
        HostThread.Run(() => ESIUtility.UpdateCompanyDataToCloudAsync(true, null, "R-input", "OIIREALMCLEANUP"));

        // The written flag is consumed by the first read, so the second read is false.
        Assert.True(ESIUtility.checkIfRealmisWrittenSuccessfully());
        Assert.False(ESIUtility.checkIfRealmisWrittenSuccessfully());
        Assert.Equal("R-input", ESIUtility.GetTheRealmID());
        Assert.Equal("R-input", StateOf("RealmToBeUsedForSetup"));
        Assert.Equal("R-input", StateOf("GetRealmId"));
        Assert.Equal("OIIREALMCLEANUP", StateOf("UpdateSourceforOIISign"));
        Assert.Equal("1", StateOf("UpdateCFOIIFlag_LastLoggedInDate"));
        // Grants are reset and, with a realm given, no new realm is created.
        Assert.Contains("IUSIntegrator.ResetGrants", Log());
        Assert.Null(Created());
    }

    [Theory]
    [InlineData(true, "1", true)]
    [InlineData(false, "1", false)] // clean-up switched off
    [InlineData(true, "2", false)]  // clean-up already done
    public void RealmDataGoesToUMSDuringCleanUp(bool cleanUpEnabled, string cleanUpState, bool sent)
    {
        Widget.SignIn(SignUp());
        // Realm data goes to UMS only with clean-up enabled and its state at "1".
        State("IsRealmCleanUpEnabled", cleanUpEnabled ? "1" : "0");
        State("userpref.OII_REALM_CLEANUP_STATE", cleanUpState);

        HostThread.Run(() => ESIUtility.UpdateCompanyDataToCloudAsync(true, null, "R-input", "SRC"));

        Assert.Equal(sent, Log().Contains("SendRealmDatatoUMS:"));
    }

    [Fact]
    public void IppRealmIsSyncedAndNothingIsWritten()
    {
        Widget.SignIn(SignUp());
        // A realm already held by IPPOperationMgr wins over the input realm: it is synced, and
        // nothing is written, saved or recorded as a source.
        IPPOperationMgr.IPPinstance.IppRealmId = "R-ipp";

        HostThread.Run(() => ESIUtility.UpdateCompanyDataToCloudAsync(true, null, "R-input", "SRC"));

        Assert.Contains("IUSIntegrator.SyncDataToCloud:R-ipp", Log());
        Assert.False(ESIUtility.checkIfRealmisWrittenSuccessfully());
        Assert.Equal("", ESIUtility.GetTheRealmID());
        Assert.Null(StateOf("RealmToBeUsedForSetup"));
        Assert.Null(StateOf("UpdateSourceforOIISign"));
    }

    /// <summary>
    /// With no input realm, one is created only for a signed-in admin, or a non-admin allowed by
    /// the config value 1, and only when the file has no realm; otherwise the file keeps what it
    /// had and nothing is saved for setup.
    /// </summary>
    [Theory]
    [InlineData(true, true, null, null, true)]     // admin, file without a realm: one is created
    [InlineData(true, false, null, null, false)]   // non-admin: none
    [InlineData(true, false, "1", null, true)]     // CompanyfileCreate.NonAdminCanCreateRealm=1
    [InlineData(true, true, null, "R-old", false)] // the file already has a realm
    [InlineData(false, true, null, null, false)]   // nobody signed in
    public void RealmIsCreatedOnlyForAnAdminWhenTheFileHasNone(bool signedIn, bool admin, string nonAdminCanCreate, string fileRealm, bool created)
    {
        if (signedIn)
            Widget.SignIn(SignUp());
        State("IsAdminUser", admin ? "1" : "0");
        State("config.CompanyfileCreate.NonAdminCanCreateRealm", nonAdminCanCreate);
        State("GetRealmId", fileRealm);

        HostThread.Run(() => ESIUtility.UpdateCompanyDataToCloudAsync(true, null, null, "SRC"));

        // A created realm becomes both the file's realm and the one saved for setup, and
        // GetTheRealmID answers it; otherwise GetTheRealmID answers "".
        string realm = Created();
        Assert.Equal(created, realm != null);
        Assert.Equal(created, ESIUtility.checkIfRealmisWrittenSuccessfully());
        Assert.Equal(created ? realm : "", ESIUtility.GetTheRealmID());
        Assert.Equal(created ? realm : fileRealm, StateOf("GetRealmId"));
        Assert.Equal(created ? realm : null, StateOf("RealmToBeUsedForSetup"));
    }

    [Fact]
    public void CompanyFileCreateFlowCreatesTheRealmUnderItsOwnSource()
    {
        Widget.SignIn(SignUp());
        State("IsAdminUser", "1");

        // false with a Realm object takes the company-file-create path, which records
        // COMPANYFILECREATE as the source although none is passed.
        HostThread.Run(() => ESIUtility.UpdateCompanyDataToCloudAsync(false, new Realm { companyName = "Acme" }));

        Assert.NotNull(Created());
        Assert.Equal(Created(), StateOf("GetRealmId"));
        Assert.Equal("COMPANYFILECREATE", StateOf("UpdateSourceforOIISign"));
    }

    [Fact]
    public void PaymentsRealmToCoreCreatesARealmWhenNothingCanBeReused()
    {
        Widget.SignIn(SignUp());
        State("IsAdminUser", "1");

        // With no backup to reuse, an admin gets a new realm and the given source is recorded.
        HostThread.Run(() => ESIUtility.updatePaymentsRealmtoCore("PAYMENTS"));

        Assert.NotNull(Created());
        Assert.Equal(Created(), ESIUtility.GetTheRealmID());
        Assert.Equal("PAYMENTS", StateOf("UpdateSourceforOIISign"));
    }

    /// <summary>
    /// With clean-up state 1 and core backup R-legacy, a signed-in MMA super admin reuses R-legacy,
    /// the source becomes OIIREALMCLEANUP and clean-up moves to 2. Without MMA a new realm is
    /// created under the given source and clean-up stays 1; without sign-in nothing is written, the
    /// realm id is "" and no source is recorded.
    /// </summary>
    [Theory]
    [InlineData(true, true, "R-legacy", "OIIREALMCLEANUP", "2")]
    [InlineData(true, false, null, "SRC", "1")]   // the legacy realm is not the user's: a new one
    [InlineData(false, true, "", null, "1")]      // the merge writes nothing: clean-up stays due
    public void PaymentsRealmToCoreReusesTheLegacyRealmInCleanUp(bool signedIn, bool mma, string reused, string source, string cleanUpState)
    {
        if (signedIn)
            Widget.SignIn(SignUp());
        State("IsAdminUser", "1");
        State("userpref.OII_REALM_CLEANUP_STATE", "1");
        State("userpref.SysinfoNGCoreCompanyIDBackup", "R-legacy");
        State("IsUserMMAAndSuperAdminOfInputRealm", mma ? "1" : "0");

        HostThread.Run(() => ESIUtility.updatePaymentsRealmtoCore("SRC"));

        // A null reused means a realm must have been created and is the one answered.
        Assert.Equal(reused ?? Created(), ESIUtility.GetTheRealmID());
        Assert.Equal(reused == null, Created() != null);
        Assert.Equal(source, StateOf("UpdateSourceforOIISign"));
        Assert.Equal(cleanUpState, StateOf("userpref.OII_REALM_CLEANUP_STATE"));
    }

    [Theory]
    [InlineData("1", true, "R1", true, true)]
    [InlineData("2", true, "R1", true, false)]  // not in clean-up
    [InlineData("1", false, "R1", true, false)] // not an admin
    [InlineData("1", true, "", true, false)]    // no realm
    [InlineData("1", true, "R1", false, false)] // not MMA and super admin of the realm
    public void MmaRealmIsReusableOnlyWhenEveryConditionHolds(string cleanUp, bool admin, string realm, bool mma, bool reusable)
    {
        State("userpref.OII_REALM_CLEANUP_STATE", cleanUp);
        State("IsAdminUser", admin ? "1" : "0");
        State("IsUserMMAAndSuperAdminOfInputRealm", mma ? "1" : "0");

        Assert.Equal(reusable, ESIUtility.checkifRealmCanbeReUsedIncaseOfMMA(realm));
    }

    [Theory]
    [InlineData("C1", "P1", true, "C1")]  // the core backup comes first
    [InlineData("", "P1", true, "P1")]    // then the payments backup
    [InlineData("", "", true, "")]
    [InlineData("C1", "P1", false, "")]   // not reusable: both outputs reset
    public void LegacyRealmPrefersTheCoreBackup(string core, string payments, bool mma, string expected)
    {
        State("userpref.OII_REALM_CLEANUP_STATE", "1");
        State("IsAdminUser", "1");
        State("IsUserMMAAndSuperAdminOfInputRealm", mma ? "1" : "0");
        State("userpref.SysinfoNGCoreCompanyIDBackup", core);
        State("userpref.RealmToBeUsedForSetupBackupforCleanUp", payments);
        // Seeded with true and "stale" so the test sees both ref outputs overwritten, including
        // the reset to false and "" when reuse is refused.
        bool reusable = true;
        string realm = "stale";

        ESIUtility.checkIfLegacyRealmCanBeReUsed(ref reusable, ref realm);

        // reusable comes back true exactly when a realm was found.
        Assert.Equal(expected != "", reusable);
        Assert.Equal(expected, realm);
    }

    [Theory]
    [InlineData("R1", true, "1")]
    [InlineData("R1", false, null)] // the reclaim preconditions fail
    [InlineData("", true, null)]    // the file has no realm
    public void ReclaimDateIsWrittenOnlyForAFileWithARealm(string realm, bool preconditions, string written)
    {
        State("GetRealmId", realm);
        State("preConditionChecksForRealmReClaim", preconditions ? "1" : "0");

        // The last-login flag is written 0 in every row, while the reclaim date is written only
        // for a file with a realm and passing preconditions.
        ESIUtility.updateRealmReclaimFlowFacts();
        ESIUtility.updateOIILastLoginDate();

        Assert.Equal(written, StateOf("UpdateCFOIIFlag_RealmReClaimDate"));
        Assert.Equal("0", StateOf("UpdateCFOIIFlag_LastLoggedInDate"));
    }
}

/// <summary>Account-maintenance (CACI) access request after a realm is written.</summary>
public class AccessRequestTests : HostTest
{
    public AccessRequestTests(ServicesFixture services) : base(services) { }

    private static string Masked(string email)
    {
        return email[0] + "****" + email.Substring(email.IndexOf('@') - 1);
    }

    [Fact]
    public void RequestForCACISendsTheRequestToTheAdmin()
    {
        string email = SignUp();
        Widget.SignIn(email);
        // The admin address comes from the MMA user id held in host state for the realm.
        State("GetMMAUserIdOfRealm", "boss@example.com");

        // Sends the request, tells the user it went to the admin, then logs the selection with the
        // requester's masked email.
        ESIUtility.RequestForCACI();

        Assert.Contains("QBInfoMessage:Request Access|Request for access to Account Maintenance Sucessfully sent to admin (boss@example.com).", Log());
        Assert.Contains("TrackUserSelection:SECONDARYCACI: EMAIL_SENT RESPONSE for admin email id " + Masked(email), Log());
    }

    /// <summary>
    /// The offer follows a written realm: CREATECOMPANY gets it by default, other sources only with
    /// ISENABLEDFORALLFLOWS 1, and ENABLED 0 turns it off.
    /// </summary>
    [Theory]
    [InlineData("CREATECOMPANY", null, null, true)]
    [InlineData("OIIREALMCLEANUP", null, null, false)] // other flows only with ISENABLEDFORALLFLOWS=1
    [InlineData("OIIREALMCLEANUP", null, "1", true)]
    [InlineData("CREATECOMPANY", "0", null, false)]    // switched off
    public void AccessIsOfferedAfterARealmIsWrittenForTheEnabledFlows(string source, string enabled, string allFlows, bool offered)
    {
        Widget.SignIn(SignUp());
        State("config.REQUESTFORCACI.ENABLED", enabled);
        State("config.REQUESTFORCACI.ISENABLEDFORALLFLOWS", allFlows);

        HostThread.Run(() => ESIUtility.UpdateCompanyDataToCloudAsync(true, null, "R-" + Guid.NewGuid().ToString("N"), source));

        Assert.True(ESIUtility.checkIfRealmisWrittenSuccessfully());
        Assert.Equal(offered, Log().Any(l => l.StartsWith("QBConfirmMessage:Request Access|")));
    }

    [Theory]
    [InlineData(false, "QBInfoMessage:Request access later|It looks like you don't want to raise an access request")]
    [InlineData(true, "QBInfoMessage:Request Access|Request for access to Account Maintenance Sucessfully sent to admin (boss@example.com).")]
    public void NewAdminWithoutAccessIsAskedToRequestIt(bool confirms, string answer)
    {
        string email = SignUp();
        Widget.SignIn(email);
        State("IsAdminUser", "1");
        State("GetMMAUserIdOfRealm", "boss@example.com");
        // The user's answer to the confirm prompt.
        State("QBConfirmMessage", confirms ? "1" : "0");

        HostThread.Run(() => ESIUtility.UpdateCompanyDataToCloudAsync(false, new Realm { companyName = "Acme" }, null, "CREATECOMPANY"));

        string[] log = Log();
        // The flow logs the missing registration with the masked email, then asks with the full
        // email and the admin address.
        Assert.Contains(log, l => l.StartsWith("TrackOIIRealmMerge:SECONDARYCACI: NOT FOUND" + Masked(email)));
        Assert.Contains(log, l => l.StartsWith("QBConfirmMessage:Request Access|It looks like your email (" + email + "), is not registered")
            && l.Contains("send an access request to the admin (boss@example.com)?"));
        Assert.Contains(log, l => l.StartsWith(answer));
        // Exactly one info message follows the answer: either the refusal notice or the sent
        // notice.
        Assert.Single(log, l => l.StartsWith("QBInfoMessage:"));
    }
}
