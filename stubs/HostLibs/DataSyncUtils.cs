// Stand-in for the host program's data-sync utilities: facts about the open company file from the
// host state file, the identity record (kept in a file beside the host state, so a second run sees
// it), and the start of the company file's sync, recorded in the host state.
using System;
using HostStubs;
using Intuit.IntuitSyncManager.SyncManagerServiceCommonTypes;

namespace DataSyncUtils
{
    public static class QBInformation
    {
        public static string GetLicenseKey() { return HostState.Get("GetLicenseNumber") ?? ""; }
        public static string GetProductId() { return HostState.Get("ProductId") ?? ""; }
        public static string GetCurrentCompanyName() { return HostState.Get("GetCompanyName") ?? ""; }
        public static string GetRealmToBeUsedForSetup() { return HostState.Get("RealmToBeUsedForSetup") ?? ""; }
        public static void SetRealmToBeUsedForSetup(string realmId) { HostState.Set("RealmToBeUsedForSetup", realmId); }
    }

    public class QBIdentityManagerRecord
    {
        public string IPPUserID { get; set; }
        public OAuthCredentials Credentials { get; set; }
        public string OpaqueToken { get; set; }
        public IPPUserInfo UserInfo { get; set; }
        public string SecondaryIPPUserID { get; set; }
        public OAuthCredentials SecondaryCredentials { get; set; }
        public string SecondaryOpaqueToken { get; set; }
        public IPPUserInfo SecondaryUserInfo { get; set; }
    }

    /// <summary>
    /// The identity record with a primary and a secondary slot. Every change is written at once to
    /// the file HOST_STATE_FILE + ".identity"; LoadRecordFromDB reads it back.
    /// </summary>
    public class QBIdentityManagerCache
    {
        private QBIdentityManagerRecord m_record;
        private bool m_loaded;

        private static string StorePath { get { return HostState.StatePath + ".identity"; } }

        public bool IsLoaded() { return m_loaded; }
        public QBIdentityManagerRecord GetRecord() { return m_record; }

        public void LoadRecordFromDB()
        {
            string path = StorePath;
            m_record = null;
            if (System.IO.File.Exists(path))
            {
                m_record = new QBIdentityManagerRecord
                {
                    IPPUserID = HostState.Get("IPPUserID", path),
                    Credentials = ReadCredentials("", path),
                    OpaqueToken = HostState.Get("OpaqueToken", path),
                    UserInfo = ReadUserInfo("", path),
                    SecondaryIPPUserID = HostState.Get("SecondaryIPPUserID", path),
                    SecondaryCredentials = ReadCredentials("Secondary", path),
                    SecondaryOpaqueToken = HostState.Get("SecondaryOpaqueToken", path),
                    SecondaryUserInfo = ReadUserInfo("Secondary", path)
                };
            }
            m_loaded = true;
        }

        public void ResetCache()
        {
            m_record = null;
            m_loaded = false;
        }

        public void CacheSyncParameters(string userId, OAuthCredentials oAuth, string opaqueToken = null)
        {
            Update(r => { r.IPPUserID = userId; r.Credentials = oAuth; r.OpaqueToken = opaqueToken; });
        }

        public void CacheSyncParameters(OAuthCredentials oAuth, IPPUserInfo userInfo)
        {
            Update(r => { r.IPPUserID = userInfo.EmailAddress; r.Credentials = oAuth; r.UserInfo = userInfo; });
        }

        public void CacheSecondarySyncParameters(string userId, OAuthCredentials oAuth, string opaqueToken = null)
        {
            Update(r => { r.SecondaryIPPUserID = userId; r.SecondaryCredentials = oAuth; r.SecondaryOpaqueToken = opaqueToken; });
        }

        public void SetIPPUserInfo(IPPUserInfo userInfo)
        {
            Update(r => r.UserInfo = userInfo);
        }

        public void CacheUserAuthID(string authId)
        {
            Update(r => (r.UserInfo = r.UserInfo ?? new IPPUserInfo(null, false, null, r.IPPUserID, null, null, null, null)).AuthId = authId);
        }

        public void CacheSecondaryUserAuthID(string authId)
        {
            Update(r => (r.SecondaryUserInfo = r.SecondaryUserInfo ?? new IPPUserInfo(null, false, null, r.SecondaryIPPUserID, null, null, null, null)).AuthId = authId);
        }

        public void DeleteOAuthTokensForthisUser()
        {
            Update(r => { r.Credentials = null; r.OpaqueToken = null; });
        }

        public void DeleteOAuthTokensForthisUserSecondary()
        {
            Update(r => { r.SecondaryCredentials = null; r.SecondaryOpaqueToken = null; });
        }

        public void DeleteIPPUserIDForthisUser()
        {
            Update(r => r.IPPUserID = null);
        }

        public void DeleteIPPAuthIDForthisUser()
        {
            Update(r => { if (r.UserInfo != null) r.UserInfo.AuthId = null; });
        }

        private void Update(Action<QBIdentityManagerRecord> change)
        {
            if (!m_loaded)
                LoadRecordFromDB();
            m_record = m_record ?? new QBIdentityManagerRecord();
            change(m_record);
            Save();
        }

        private void Save()
        {
            string path = StorePath;
            HostState.Set("IPPUserID", m_record.IPPUserID, path);
            WriteCredentials("", m_record.Credentials, path);
            HostState.Set("OpaqueToken", m_record.OpaqueToken, path);
            WriteUserInfo("", m_record.UserInfo, path);
            HostState.Set("SecondaryIPPUserID", m_record.SecondaryIPPUserID, path);
            WriteCredentials("Secondary", m_record.SecondaryCredentials, path);
            HostState.Set("SecondaryOpaqueToken", m_record.SecondaryOpaqueToken, path);
            WriteUserInfo("Secondary", m_record.SecondaryUserInfo, path);
        }

        private static OAuthCredentials ReadCredentials(string slot, string path)
        {
            if (HostState.Get(slot + "AccessKey", path) == null)
                return null;
            return new OAuthCredentials
            {
                ConsumerKey = HostState.Get(slot + "ConsumerKey", path),
                ConsumerKeySecret = HostState.Get(slot + "ConsumerKeySecret", path),
                AccessKey = HostState.Get(slot + "AccessKey", path),
                AccessKeySecret = HostState.Get(slot + "AccessKeySecret", path)
            };
        }

        private static void WriteCredentials(string slot, OAuthCredentials c, string path)
        {
            HostState.Set(slot + "ConsumerKey", c == null ? null : c.ConsumerKey ?? "", path);
            HostState.Set(slot + "ConsumerKeySecret", c == null ? null : c.ConsumerKeySecret ?? "", path);
            HostState.Set(slot + "AccessKey", c == null ? null : c.AccessKey ?? "", path);
            HostState.Set(slot + "AccessKeySecret", c == null ? null : c.AccessKeySecret ?? "", path);
        }

        private static IPPUserInfo ReadUserInfo(string slot, string path)
        {
            if (HostState.Get(slot + "EmailAddress", path) == null)
                return null;
            return new IPPUserInfo(HostState.Get(slot + "AuthId", path), false, null, HostState.Get(slot + "EmailAddress", path), null,
                HostState.Get(slot + "LastName", path), HostState.Get(slot + "FirstName", path), null);
        }

        private static void WriteUserInfo(string slot, IPPUserInfo u, string path)
        {
            HostState.Set(slot + "AuthId", u == null ? null : u.AuthId, path);
            HostState.Set(slot + "EmailAddress", u == null ? null : u.EmailAddress ?? "", path);
            HostState.Set(slot + "FirstName", u == null ? null : u.FirstName, path);
            HostState.Set(slot + "LastName", u == null ? null : u.LastName, path);
        }
    }

    /// <summary>Starts the company file's sync: records the start and its realm in the host state.</summary>
    public class CompanyFileSyncStarter
    {
        private static readonly CompanyFileSyncStarter instance = new CompanyFileSyncStarter();
        private string m_realmId;

        public static CompanyFileSyncStarter Instance() { return instance; }

        public void SetSyncParameters(OAuthCredentials credentials, string realmId)
        {
            m_realmId = realmId;
        }

        public void StartSetupForCompanyFileNow()
        {
            HostState.Set("SyncStarted", "Now:" + m_realmId);
        }

        public void StartSetupForCompanyFileAtFileOpen()
        {
            HostState.Set("SyncStarted", "AtFileOpen:" + m_realmId);
        }
    }
}
