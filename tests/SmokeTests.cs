using SetUp.IPPAPIs;
using Xunit;

public class SmokeTests
{
    [Fact]
    public void ValidEmail()
    {
        Assert.True(IPPOperationMgr.IsValidEmail("a.b@example.com"));
    }
}
