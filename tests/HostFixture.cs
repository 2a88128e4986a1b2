using System;
using System.IO;
using System.Linq;
using HostStubs;
using SetUp.IPPAPIs;
using SetUp.QIM;
using SetUp.Utils;
using Xunit;

/// <summary>Starts the services stand-in once, on a free local port, and points SetUp at it.</summary>
public class ServicesFixture : IDisposable
{
    public ServicesFixture()
    {
        Host = Services.ServiceHost.Start(FixedServer.FreeLocalUrl());
        Environment.SetEnvironmentVariable("SERVICES_URL", Host.BaseUrl);
    }

    public Services.ServiceHost Host { get; private set; }

    public void Dispose()
    {
        Host.Stop();
    }
}

[CollectionDefinition("SetUp")]
public class SetUpCollection : ICollectionFixture<ServicesFixture>
{
}

/// <summary>
/// Every test starts from a fresh host state file and fresh process-wide SetUp state: the identity
/// cache reloaded from the new file, a new IPPOperationMgr, the ESIUtility realm fields cleared.
/// </summary>
[Collection("SetUp")]
public abstract class HostTest : IDisposable
{
    private readonly string m_dir = Path.Combine(Path.GetTempPath(), "setup-tests-" + Guid.NewGuid().ToString("N"));
    protected readonly Services.ServiceHost Services;

    protected HostTest(ServicesFixture services)
    {
        Services = services.Host;
        Directory.CreateDirectory(m_dir);
        Environment.SetEnvironmentVariable("HOST_STATE_FILE", Path.Combine(m_dir, "host.state"));
        State("GetLicenseNumber", "1111-2222-3333-444");
        State("ProductId", "test-product");
        typeof(IPPOperationMgr).GetField("ippInstance", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, null);
        QBIdentityManager.Instance.LoadUserInfoFromDB();
        ESIUtility.realmIDWrittenToDB = false;
        ESIUtility.ClearCachedRealmIDCreatedDuringFeatureOnboarding();
    }

    /// <summary>Writes one fact into the host state file.</summary>
    protected static void State(string key, string value)
    {
        HostState.Set(key, value);
    }

    protected static string StateOf(string key)
    {
        return HostState.Get(key);
    }

    /// <summary>The log lines the host stand-in appended, without their "log=" prefix.</summary>
    protected static string[] Log()
    {
        string path = HostState.StatePath;
        return File.Exists(path) ? File.ReadAllLines(path).Where(l => l.StartsWith("log=")).Select(l => l.Substring(4)).ToArray() : new string[0];
    }

    /// <summary>A new account on the services stand-in, signed in through IPPOperationMgr.</summary>
    protected static string SignUp(string first = "Ann", string last = "Lee", string password = "secret123")
    {
        string email = "user" + Guid.NewGuid().ToString("N").Substring(0, 8) + "@example.com";
        IPPOperationMgr.IPPinstance.CreateIPPAccount(new SetUp.IPPCommonTypes.RegisterIPPAccountRequest
        {
            UserID = email, Password = password, FirstName = first, LastName = last
        });
        return email;
    }

    public void Dispose()
    {
        Directory.Delete(m_dir, true);
    }
}
