/*
 * Exercises ESIUtility's helpers for enum texts, help commands, pattern and mail checks and UTF-8
 * decoding, with the Plan enum below as a small subject.
 */
using System.ComponentModel;
using SetUp.Utils;
using Xunit;

public class UtilityTests : HostTest
{
    public UtilityTests(ServicesFixture services) : base(services) { }

    /// <summary>
    /// Simple has a Description and the value 2, while Plus has no description and the lower value
    /// 1, so tests can tell description from name and value order from declaration order.
    /// </summary>
    public enum Plan
    {
        [Description("Simple Start")] Simple = 2,
        Plus = 1
    }

    [Theory]
    [InlineData(Plan.Simple, "Simple Start")]
    [InlineData(Plan.Plus, "Plus")] // no Description: the name
    public void EnumTextsRoundTrip(Plan plan, string text)
    {
        Assert.Equal(text, ESIUtility.stringValueOf(plan));
        Assert.Equal(plan, ESIUtility.enumValueOf(text, typeof(Plan)));
    }

    [Theory]
    [InlineData("Simple")]       // the name of a described member
    [InlineData("simple start")] // case differs
    public void UnknownEnumTextGivesNoMember(string text)
    {
        // An unmatched text returns something that is not a Plan; matching goes by the description
        // where one exists and is case-sensitive.
        Assert.IsNotType<Plan>(ESIUtility.enumValueOf(text, typeof(Plan)));
    }

    [Fact]
    public void EnumToListGivesTheTextsInValueOrder()
    {
        // Plus (1) comes before Simple Start (2) although Simple is declared first, so the list
        // follows value order.
        Assert.Equal(new[] { "Plus", "Simple Start" }, ESIUtility.EnumToList(typeof(Plan)));
    }

    [Fact]
    public void HelpIdGoesIntoTheHelpCommand()
    {
        Assert.Equal("qbw:qbhelp?hapid=HAP_X&action=show&scope=topicAndContext&mode=default", ESIUtility.GetQBHAPId("HAP_X"));
    }

    [Theory]
    [InlineData("12345", true)]
    [InlineData("1234a", false)]
    public void ValidatePatternMatchesTheWholePattern(string input, bool valid)
    {
        Assert.Equal(valid, ESIUtility.ValidatePattern(input, @"^\d{5}$"));
        // The warning (a WPF box) shows only for a failed match with showmessage: ask for it on a match.
        Assert.Equal(valid, ESIUtility.ValidatePattern(input, @"^\d{5}$", valid, "Enter five digits"));
    }

    [Theory]
    [InlineData("ann.lee@example.com", true)]
    [InlineData("\"ann lee\"@example.com", true)]
    [InlineData("ann@[10.0.0.1]", true)]
    [InlineData("ann..lee@example.com", false)]
    [InlineData("ann@example", false)]
    [InlineData(null, false)]
    public void IsMailAddressValid(string address, bool valid)
    {
        // A quoted local part and a bracketed address literal are accepted; doubled dots, a domain
        // without a dot and null are rejected.
        Assert.Equal(valid, ESIUtility.IsMailAddressValid(address));
    }

    [Theory]
    [InlineData(new byte[] { 0x63, 0x61, 0x66, 0xC3, 0xA9 }, "caf\u00e9")]
    [InlineData(new byte[] { 0x61, 0xFF }, "a\uFFFD")] // malformed: replaced, no exception
    public void UTF8BytesDecode(byte[] bytes, string text)
    {
        Assert.Equal(text, ESIUtility.UTF8ByteArrayToString(bytes));
    }
}
