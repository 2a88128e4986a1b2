// Stand-ins for the host program's online-identity integrations: user info for an OAuth 2 header
// (asked of the sign-in service under SERVICES_URL), the realm writer (company info from the host
// state, realms with new ids, updates recorded in the host state) and the account-maintenance
// access requests (kept per realm and user).
using System;
using System.Collections.Generic;
using System.Net;
using System.Web.Script.Serialization;
using HostStubs;

namespace IUSWrapper
{
    /// <summary>The Authorization header of a signed-in user.</summary>
    public class OAuth2Header : WebHeaderCollection
    {
    }

    public class IUSWrapperException : Exception
    {
        public IUSWrapperException(string message, Exception inner = null) : base(message, inner) { }
    }

    public class Email
    {
        public string address;
    }

    public class User
    {
        public string userId;
        public Email email;
    }

    public class IUSWrapperUnit
    {
        private readonly WebHeaderCollection m_header;

        public IUSWrapperUnit(WebHeaderCollection header)
        {
            m_header = header;
        }

        public User GetUserInfo()
        {
            if (m_header == null)
                throw new IUSWrapperException("No signed-in user");
            try
            {
                using (WebClient client = new WebClient())
                {
                    client.Headers.Add(m_header);
                    var info = new JavaScriptSerializer().Deserialize<Dictionary<string, string>>(client.DownloadString(HostState.ServicesUrl + "oauth2/userinfo"));
                    return new User { userId = info["userId"], email = new Email { address = info["email"] } };
                }
            }
            catch (WebException ex)
            {
                throw new IUSWrapperException("User info request failed: " + ex.Message, ex);
            }
        }
    }
}

namespace IUSIntegrator
{
    public interface IRealm
    {
        string realmId { get; set; }
    }

    public class Realm : IRealm
    {
        public string realmId { get; set; }
        public string companyName { get; set; }
    }

    public class IUSIntegratorException : Exception
    {
        public IUSIntegratorException(string statusDescription) : base(statusDescription)
        {
            StatusDescription = statusDescription;
        }

        public string StatusDescription { get; private set; }
    }

    public class IUSIntegratorClass
    {
        private WebHeaderCollection m_headers;

        public static IUSIntegratorClass CreateIUSIntegrator(bool upgradeOrCatchAllFlow)
        {
            return new IUSIntegratorClass();
        }

        public void setOAuth2Headers(WebHeaderCollection headers)
        {
            m_headers = headers;
        }

        /// <summary>The open company file's name and realm (state keys GetCompanyName, GetRealmId).</summary>
        public IRealm ReadCompanyInfo(bool refresh)
        {
            return new Realm { realmId = HostState.Get("GetRealmId") ?? "", companyName = HostState.Get("GetCompanyName") ?? "" };
        }

        public void CreateRealm(ref IRealm realm)
        {
            if (m_headers == null)
                throw new IUSIntegratorException("Unauthorized: no signed-in user");
            realm.realmId = DateTime.UtcNow.ToString("yyMMdd") + Guid.NewGuid().ToString("N").Substring(0, 10);
            HostState.Log("IUSIntegrator.CreateRealm:" + realm.realmId);
        }

        /// <summary>Writes the realm into the company file (state key GetRealmId).</summary>
        public void UpdateCompanyInfo(ref IRealm realm)
        {
            HostState.Set("GetRealmId", realm.realmId);
            HostState.Log("IUSIntegrator.UpdateCompanyInfo:" + realm.realmId);
        }

        public void SyncDataToCloud(string realmId, IRealm realm)
        {
            HostState.Log("IUSIntegrator.SyncDataToCloud:" + realmId);
        }

        public void ResetGrants()
        {
            HostState.Log("IUSIntegrator.ResetGrants");
        }
    }
}

namespace EISIntegration
{
    public enum CACIREQUESTSTATE
    {
        NOT_FOUND,
        ACTIVE,
        EXPIREDPENDING,
        PROVISIONALPENDING,
        NO_PRIMARYRESPONSE,
        RESPONSE_SENT,
        RESPONSE_STAMPED
    }

    /// <summary>Access-request state per realm and user; a pair never asked about is NOT_FOUND.</summary>
    public class EISData
    {
        private static readonly EISData instance = new EISData();
        private readonly Dictionary<string, CACIREQUESTSTATE> m_states = new Dictionary<string, CACIREQUESTSTATE>();
        private string m_authId;
        private string m_realmId;

        public static EISData GetEISDataInstance() { return instance; }

        public void SetOAuth2(string authorization) { }
        public void SetAuthID(string authId) { m_authId = authId; }
        public void SetCACIInfo(string licenseNumber, string realmId) { m_realmId = realmId; }

        /// <summary>The realm's admin (state key GetMMAUserIdOfRealm).</summary>
        public string GetPrimaryCACIEmailID() { return HostState.Get("GetMMAUserIdOfRealm") ?? ""; }

        public CACIREQUESTSTATE SecondaryCACIValidate()
        {
            lock (m_states)
            {
                CACIREQUESTSTATE state;
                return m_states.TryGetValue(m_realmId + "|" + m_authId, out state) ? state : CACIREQUESTSTATE.NOT_FOUND;
            }
        }

        public CACIREQUESTSTATE SecondaryCACICreateRequest()
        {
            lock (m_states)
            {
                return m_states[m_realmId + "|" + m_authId] = CACIREQUESTSTATE.RESPONSE_SENT;
            }
        }
    }
}
