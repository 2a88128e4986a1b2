// Stand-in for the sync manager's common types and service configuration: OAuth 1.0a
// credentials, the stored user profile, and service addresses built from the setting SERVICES_URL.
using HostStubs;

namespace Intuit.IntuitSyncManager.SyncManagerServiceCommonTypes
{
    public class OAuthCredentials
    {
        public string ConsumerKey { get; set; }
        public string ConsumerKeySecret { get; set; }
        public string AccessKey { get; set; }
        public string AccessKeySecret { get; set; }
    }

    public class IPPUserInfo
    {
        public IPPUserInfo(string authId, bool isVerified, string screenName, string emailAddress, string intuitId, string lastName, string firstName, string middleName)
        {
            AuthId = authId;
            EmailAddress = emailAddress;
            LastName = lastName;
            FirstName = firstName;
        }

        public string AuthId { get; set; }
        public string EmailAddress { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
    }
}

namespace Intuit.IntuitSyncManager.SyncServicesConfig
{
    public enum SyncService
    {
        InitEndPoint,
        PulseCheckEndPoint,
        DoesUserExistEndPoint,
        LoginEndPoint,
        RegisterIPPAccountEndPoint,
        CreateCompanyEndPoint,
        IPPGetUserInfo,
        RUN_IPP_PAAFv3,
        IPP_FRGT_PWD_PSTLGN_DEEPLINK_URL,
        FORGOT_PASS_SITE
    }

    /// <summary>Each address is SERVICES_URL followed by the service's name.</summary>
    public class EnvConfig
    {
        public static EnvConfig Current { get; } = new EnvConfig();

        public string this[SyncService service]
        {
            get { return HostState.ServicesUrl + service; }
        }
    }
}
