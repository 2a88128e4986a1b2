/*
 * Checks the visibility managers that decide whether sign-in may be shown. The cases cover which
 * variant the factory returns, how DoSystemCheck stops at a disabling setting and records the
 * reason, and how error ids map to texts. Texts are read back through the static GetLastError, so
 * each case sets state before its check and reads the error right after it.
 */
using System;
using SetUp.Windows;
using Xunit;
using E = SetUp.Windows.IPPVisibilityManagerErrCodes;

// DoSystemCheck is stopped before its SKU check, which (like the licence and sample-file checks)
// goes through a ProxyToQB method with a WPF catch block.
public class VisibilityTests : HostTest
{
    public VisibilityTests(ServicesFixture services) : base(services) { }

    [Theory]
    [InlineData(true, typeof(IPPVisibilityManagerUpgrade))]
    [InlineData(false, typeof(IPPVisibilityManagerCatchAll))]
    public void EachVariantStopsAtAnINIThatHidesSignIn(bool upgrade, Type variant)
    {
        State("CanShowIPPWindow", "0");
        State("dce.EcoSystemEnableInUpgrade", "1");

        // true gives the upgrade variant and false the catch-all one.
        var manager = IPPVisibilityMgrFactory.Instance(upgrade);

        Assert.IsType(variant, manager);
        Assert.False(manager.DoSystemCheck());
        Assert.Equal("This functionality is disabled through INI file.", E.GetLastError());
        if (upgrade)
            Assert.False(manager.IsReadyToShowIPP());
    }

    [Fact]
    public void CountryCheckComesFirstAndRecordsItsError()
    {
        State("IsCountryCAUK", "1");
        // A different error is set first, so the last assertion proves DoSystemCheck overwrites it
        // with the country error.
        E.SetLastError(E.ErrorId.IPPNotReady);
        var manager = new IPPVisibilityManager();

        Assert.False(manager.DoSystemCheck());
        Assert.False(manager.IsReadyToShowIPP());
        Assert.Equal("This feature is not supported for this country.", E.GetLastError());
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)] // the service cannot be reached
    public void IPPCheckPingsTheService(bool reachable)
    {
        string url = Environment.GetEnvironmentVariable("SERVICES_URL");
        var manager = new IPPVisibilityManager();
        try
        {
            if (!reachable)
                Environment.SetEnvironmentVariable("SERVICES_URL", "http://127.0.0.1:1/");
            Assert.Equal(reachable, manager.DoIPPCheck());
        }
        finally
        {
            Environment.SetEnvironmentVariable("SERVICES_URL", url);
        }
    }

    [Theory]
    [InlineData(E.ErrorId.DisabledFromConfig, "This feature is suppressed from configuration file.")]
    [InlineData((E.ErrorId)99, "Unknown Error. Please check log files for more details.")]
    public void ErrorTextsFollowTheErrorIds(E.ErrorId id, string text)
    {
        E.SetLastError(id);

        Assert.Equal(text, E.GetLastError());
    }
}
