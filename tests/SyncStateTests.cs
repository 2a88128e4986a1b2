/*
 * Checks how IPPOperationMgr and IPPLoginSyncState read the sign-in and sync state of a company
 * file, how the sync user name is taken from the prefill email, and which strings count as email
 * addresses.
 */
using SetUp.IPPAPIs;
using SetUp.Windows;
using Xunit;
using S = SetUp.Windows.IPPLoginSyncState.IPPLOGINSYNC_STATES;

public class SyncStateTests : HostTest
{
    public SyncStateTests(ServicesFixture services) : base(services) { }

    [Theory]
    [InlineData(false, false, S.STATE_NEW_NOIAM_NOSYNC)]
    [InlineData(true, false, S.STATE_OPTEDOUT_IAMEXIST_NOSYNC)]
    [InlineData(true, true, S.STATE_OPTEDIN_IAMEXIST_SYNCEXIST)]
    [InlineData(false, true, S.STATE_UPGRADE_NOIAM_SYNCEXIST)]
    public void StateFollowsTheSignedInAccountAndTheSync(bool signedIn, bool inSync, S expected)
    {
        // A signed-up account and the IsDataSyncSetupComplete flag are the two inputs, and each of
        // the four pairs maps to its own state; IsAlreadyInSync follows the flag alone.
        if (signedIn)
            SignUp();
        State("IsDataSyncSetupComplete", inSync ? "1" : "0");

        Assert.Equal(inSync, IPPOperationMgr.IsAlreadyInSync("Acme.qbw"));
        Assert.Equal(expected, IPPLoginSyncState.GetCurrentState("Acme.qbw"));
    }

    [Theory]
    [InlineData("Acme.qbw", "ann.lee@example.com", "ann.lee@example.com")]
    [InlineData("Acme.qbw", "ann.lee", "")]               // not an email
    [InlineData("", "ann.lee@example.com", "")]           // no company file
    [InlineData(null, "ann.lee@example.com", "")]         // null file: caught
    public void SyncUserNameIsTheFilesValidPrefillEmail(string file, string prefill, string expected)
    {
        State("GetSyncPreFillUserName", prefill);

        // The prefill comes back only for a non-empty file name and a valid email; every other
        // case, a null file included, gives an empty string rather than an exception.
        Assert.Equal(expected, IPPOperationMgr.GetSynUserName(file));
    }

    [Theory]
    [InlineData("ann.lee@example.com", true)]
    [InlineData("ann@[10.0.0.1]", true)]
    [InlineData("ann@example", false)]
    [InlineData("ann lee@example.com", false)]
    [InlineData("ann@example.c", false)]
    public void IsValidEmail(string input, bool valid)
    {
        Assert.Equal(valid, IPPOperationMgr.IsValidEmail(input));
    }
}
