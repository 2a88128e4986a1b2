/*
 * Checks that each hard-expiry setter copies only its own version value into storage. The sign-in
 * setter writes the core version and the migration flag, and the payments setter writes only the
 * payments version.
 */
using SetUp.Utils;
using Xunit;

public class TokenExpiryTests : HostTest
{
    public TokenExpiryTests(ServicesFixture services) : base(services) { }

    [Theory]
    [InlineData(false, "SetVersionToDB", "7.1", "true")]        // sign-in: migration flag and the core version
    [InlineData(true, "SetVersionToDB.payment", "9.2", null)]   // payments: only the payments version
    public void HardExpiryStoresTheVersionOfItsOwnKind(bool payment, string written, string version, string migrated)
    {
        State("GetOCDVersionValueFromMessageDB", "7.1");
        State("GetOCDVersionValueFromMessageDB.payment", "9.2");

        if (payment)
            PredictTokenExpiry.SetPaymentHardExpiryFlag();
        else
            PredictTokenExpiry.SetHardExpiryAndMigrationFlags();

        Assert.Equal(version, StateOf(written));
        // The version key of the other kind must stay unset.
        Assert.Null(StateOf(payment ? "SetVersionToDB" : "SetVersionToDB.payment"));
        Assert.Equal(migrated, StateOf("dbpref.MIGRATEDFROMOAUTH1"));
    }
}
