/*
 * Drives Helper's reminder drop-down and skip helpers through configuration state set with State,
 * and asserts the day values and texts each choice ends up with. The constructor fixes the total
 * of allowed skip days at 14 and clears Helper's static workflow and skip count. LimitSkips turns
 * on the two flags that restrict the choices. The remaining cases each read one configuration key:
 * the remind-me date, the remind-me frequency and the skip-count switch.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using SetUp.Utils;
using Xunit;

public class ReminderTests : HostTest
{
    public ReminderTests(ServicesFixture services) : base(services)
    {
        // SourceWorkflow and noOfDaysUserHasSkipped are static, so a value left by an earlier test
        // would carry into this one; resetting them keeps the cases independent.
        Helper.SourceWorkflow = "";
        Helper.noOfDaysUserHasSkipped = 0;
        State("GetTotalSkipDays", "14");
    }

    private static string Days(List<Helper.RemindMeToLogin> list)
    {
        // Joins the Value of each choice with commas, so a whole list is compared as one string
        // such as "-1,2,7".
        return string.Join(",", list.Select(r => r.Value));
    }

    private static void LimitSkips(bool onlyLimitedForAdmin, bool realmManagement)
    {
        State("OnlyLimitedSkipForAdmin", onlyLimitedForAdmin ? "1" : "0");
        State("IsOIIRealmMgmtEnabled", realmManagement ? "1" : "0");
    }

    [Fact]
    public void DropDownOffersTheBuiltInChoices()
    {
        var list = new Helper().GetListOfDropDown();

        // With neither flag set, Never (value 0) is kept and comes last, after Sign In Later (-1).
        Assert.Equal("-1,2,7,0", Days(list));
        Assert.Equal(new[] { "Sign In Later", "In 2 Days", "In 7 days", "Never" }, list.Select(r => r.ValueString));
    }

    [Theory]
    [InlineData(7, "-1,2,7")]  // 7 days left: 7 just fits
    [InlineData(10, "-1,2")]   // 4 days left: 7 no longer fits
    [InlineData(13, "-1,1")]   // nothing fits: the day left is offered
    [InlineData(14, "-1,2,7")] // none left: every choice
    public void DropDownKeepsTheChoicesThatFitTheDaysLeftToSkip(int skipped, string expected)
    {
        LimitSkips(true, true);
        // With the total of 14, skipping 10 leaves 4 days, so 2 still fits but 7 does not.
        // Skipping 14 leaves 0, which is treated as no limit.
        Helper.noOfDaysUserHasSkipped = skipped;

        var list = new Helper().GetListOfDropDown();

        Assert.Equal(expected, Days(list));
        // When a single day is left, the second choice becomes that one day, so its text reads In
        // 1 Days.
        Assert.Equal(skipped == 13 ? "In 1 Days" : "In 2 Days", list[1].ValueString);
    }

    [Theory]
    [InlineData("", "CompanyfileCreate")]
    [InlineData("OIIFILEOPEN", "OIIFILEOPEN")]
    public void DropDownReadsTheWorkflowsChoicesFromConfiguration(string workflow, string key)
    {
        LimitSkips(true, true);
        // The entry whose Days is "x" is not a number and is dropped, so only 3 and 5 follow Sign
        // In Later; an empty workflow reads the CompanyfileCreate key.
        State("config.REALMMANAGEMENT." + key + ".Frequency", "[{\"Days\":\"3\",\"Description\":\"In 3 days\"},{\"Days\":\"x\",\"Description\":\"Bad\"},{\"Days\":\"5\",\"Description\":\"In 5 days\"}]");
        var helper = new Helper();

        helper.GetListOfDropDown(workflow);
        var list = helper.GetListOfDropDown(workflow);   // a second call does not stack the choices

        Assert.Equal("-1,3,5", Days(list));
        Assert.Equal("In 5 days", list[2].ValueString);
    }

    [Fact]
    public void DropDownFallsBackToTheDefaultListOnUnreadableConfiguration()
    {
        LimitSkips(true, true);
        State("config.REALMMANAGEMENT.CompanyfileCreate.Frequency", "{not json");

        // Malformed JSON must not throw; the list falls back to the built-in choices, without
        // Never because skips are limited.
        Assert.Equal("-1,2,7", Days(new Helper().GetListOfDropDown()));
    }

    [Theory]
    [InlineData(false, false, "", true, true)]
    [InlineData(false, true, "UPGRADE", false, true)] // the configured list ignores the workflow here
    [InlineData(true, false, "", true, true)]
    [InlineData(true, false, "UPGRADE", false, false)]
    [InlineData(true, true, "", false, false)]
    public void NeverIsOfferedUnlessSkipsAreLimited(bool onlyLimitedForAdmin, bool realmManagement, string workflow, bool inDefault, bool inConfigured)
    {
        LimitSkips(onlyLimitedForAdmin, realmManagement);
        Helper.SourceWorkflow = workflow;
        var helper = new Helper();

        // Across these rows, the default list loses Never when the workflow is UPGRADE or both
        // flags are on. GetListOfDropDown loses it when OnlyLimitedSkipForAdmin is on together
        // with realm management or the UPGRADE workflow.
        Assert.Equal(inDefault, helper.GetDefaultList().Any(r => r.Value == 0 && r.ValueString == "Never"));
        Assert.Equal(inConfigured, helper.GetListOfDropDown().Any(r => r.Value == 0 && r.ValueString == "Never"));
    }

    [Fact]
    public void AdminDaysLeftAreTheTotalLessTheDaysSkipped()
    {
        Helper.noOfDaysUserHasSkipped = 5;

        Assert.Equal("14", Helper.GetTotalSkipDays(true));
        // 9 is the total of 14 less the 5 days skipped; the total itself comes back as a string.
        Assert.Equal(9, Helper.getAdminRemainingDaysforSkip());
    }

    [Theory]
    [InlineData("3", 3)]
    [InlineData("0", 0)] // Never and Sign In Later: no date
    public void RemindMeDateIsThatManyDaysAhead(string days, int ahead)
    {
        DateTime d = DateTime.Today.AddDays(ahead);
        string sep = CultureInfo.CurrentCulture.DateTimeFormat.DateSeparator;

        // The expected date is month, day and four-digit year joined by the current culture's
        // separator; zero days gives an empty string.
        Assert.Equal(ahead > 0 ? string.Format("{0:00}{3}{1:00}{3}{2:0000}", d.Month, d.Day, d.Year, sep) : "", Helper.getRemindMeDate(days));
    }

    [Theory]
    [InlineData(null, 7)]
    [InlineData("5", 5)]
    public void RemindMeDaysComeFromConfigurationWithSevenByDefault(string configured, int days)
    {
        State("config.REALMMANAGEMENT.OIIFILEOPEN.RemindMeFrequency", configured);

        Assert.Equal(days, new Helper().GetRemindMeDays());
    }

    [Theory]
    [InlineData("1", true)]
    [InlineData("true", false)]
    [InlineData(null, false)]
    public void SkipCountIsEnabledOnlyByOne(string configured, bool enabled)
    {
        State("config.REALMMANAGEMENT.IsSKipCountEnabled", configured);

        Assert.Equal(enabled, new Helper().GetIsUserSkipCntEnabled());
    }
}
