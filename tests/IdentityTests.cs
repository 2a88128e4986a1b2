using SetUp.QIM;
using Xunit;

public class IdentityTests : HostTest
{
    public IdentityTests(ServicesFixture services) : base(services) { }

    [Fact]
    public void CreateIPPAccountSavesTheSignedInAccount()
    {
        string email = SignUp("Ann", "Lee");

        Assert.Equal(email, QBIdentityManager.Instance.GetCurrentIAMUser());
        Assert.Equal("Ann", QBIdentityManager.Instance.GetFirstName());
        Assert.NotNull(QBIdentityManager.Instance.GetOauthTokens());
    }
}
