/* Plain stand-in of the host program's FeaturesBridge.DLL (also built as FeaturesBridge.dll, the
 * name IPPLoginSyncMgr and a few others import): only the exports that SetUp's jobs reach. Getters answer
 * from the state file, setters write it, and host actions append a log line; keys in state.c.
 * Strings: managed `string` arrives and leaves as UTF-8 char*; returned ones are malloc'd (Mono
 * frees them). */
#include "state.h"
#include <stdlib.h>
#include <string.h>

#define STRING(name) EXPORT char *name(void) { return state_str(#name); }
#define FLAG(name)   EXPORT BOOL name(void) { return state_bool(#name); }
#define EVENT(name)  EXPORT void name(const char *text) { state_log(#name, S(text)); }
#define ACTION(name) EXPORT void name(void) { state_log(#name, ""); }
#define COMMAND(name) \
    EXPORT int name(const char *text) { state_log(#name, S(text)); return (int)state_int(#name); }

static void set_int(const char *key, long long v)
{
    char *s = strf("%lld", v);
    state_set(key, s);
    free(s);
}

static void log_free(const char *name, char *text)
{
    state_log(name, text);
    free(text);
}

/* Getters */
STRING(GetLicenseNumber)
STRING(GetIndustryName)
STRING(GetLegalAddress)
STRING(GetPhoneNumber)
STRING(GetCompanyType)
STRING(GetMMAUserIdOfRealm)
STRING(GetCompanyFileName)
STRING(GetRealmId)
STRING(GetSyncPreFillUserName)

EXPORT char *GetOCDVersionValueFromMessageDB(BOOL isPayment)
{
    return state_str(isPayment ? "GetOCDVersionValueFromMessageDB.payment"
                               : "GetOCDVersionValueFromMessageDB");
}

FLAG(UserHasMAS)
FLAG(CanShowIPPWindow)
FLAG(IsSupportedSKUForEcosysytem)
FLAG(IsAdminUser)
FLAG(IsDataSyncSetupComplete)
FLAG(IsSampleCompanyFile)
FLAG(IsSingleLicense)
FLAG(IsSecondaryAccountToBeUsed)
FLAG(OIIDuringCreateCompany)
FLAG(IsGuestUserWorkflowDisabledFromDCE)
EXPORT BOOL checkifRealmMergeisEnabled(const char *f) { return state_bool("checkifRealmMergeisEnabled"); }
EXPORT BOOL checkIfCoreOrPayrollGrantExits(const char *realm)
{
    return state_bool("checkIfCoreOrPayrollGrantExits");
}
EXPORT BOOL1 IsPaaFEnabled(void) { return state_bool("IsPaaFEnabled") ? 1 : 0; }

/* status is a ref to a 4-byte enum (RealmUserExecutionStatus); left as passed. */
EXPORT BOOL IsUserMMAAndSuperAdminOfInputRealm(int32_t *status, const char *realm)
{
    return state_bool("IsUserMMAAndSuperAdminOfInputRealm");
}


EXPORT int GetQBDataPrivateProfileInt(const char *section, const char *key)
{
    char *k = strf("profile.%s.%s", S(section), S(key));
    int r = (int)state_int(k);
    free(k);
    return r;
}

/* ref BSTR params: the BSTR Mono passed in is replaced by a new one. */
EXPORT void GetTheAdminEmailID(BSTR *email) { bstr_replace(email, state_str("GetTheAdminEmailID")); }

EXPORT void ReadUserDBPreferences(const char *name, BSTR *value)
{
    char *k = strf("userpref.%s", S(name));
    bstr_replace(value, state_str(k));
    free(k);
}

/* IntPtr out params: malloc'd UTF-8, released by the caller through DeleteString. */
EXPORT BOOL GetQBInstalledEmailId(const char *license, char **email)
{
    char *v = state_get("GetQBInstalledEmailId");
    if (v && *v && email) { *email = v; return 1; }
    free(v);
    return 0;
}

EXPORT BOOL DeleteString(char *s) { free(s); return 1; }

EXPORT void *GetQBMainWindow(void) { return NULL; }

/* Setters */

EXPORT void SetVersionToDB(const char *version, BOOL isPayment)
{
    state_set(isPayment ? "SetVersionToDB.payment" : "SetVersionToDB", S(version));
}

EXPORT void WriteUserPreferencesToDB(const char *name, const char *value)
{
    char *k = strf("userpref.%s", S(name));
    state_set(k, S(value));
    free(k);
}

EXPORT void SetDBPrefFlag(const char *name, const char *value)
{
    char *k = strf("dbpref.%s", S(name));
    state_set(k, S(value));
    free(k);
}

EXPORT void UpdateCFOIIFlag_RealmReClaimDate(void)
{
    state_set("UpdateCFOIIFlag_RealmReClaimDate", "1");
}

EXPORT void UpdateCFOIIFlag_LastLoggedInDate(BOOL realmCreateWorkflow)
{
    state_set("UpdateCFOIIFlag_LastLoggedInDate", realmCreateWorkflow ? "1" : "0");
}

EXPORT BOOL UpdateCFOIIFlag_RealmCreatedDetails(void)
{
    state_set("UpdateCFOIIFlag_RealmCreatedDetails", "1");
    return 1;
}

EXPORT BOOL UpdateSourceforOIISign(const char *source)
{
    state_set("UpdateSourceforOIISign", S(source));
    return 1;
}

EXPORT void SetIpnEmail(const char *email) { state_set("SetIpnEmail", S(email)); }
EXPORT void SetMerchantOrderID(const char *id) { state_set("SetMerchantOrderID", S(id)); }
EXPORT void SetPaafStatusFromESI(int16_t status) { set_int("SetPaafStatusFromESI", status); }
EXPORT void SetIPNPaymentInfoFromESI(int16_t status) { set_int("SetIPNPaymentInfoFromESI", status); }

/* Tracking, messages and host actions: logged */
EVENT(TrackUserSelection)
EVENT(TrackLoginSync)
EVENT(TrackOIIRealmMerge)
EVENT(TrackROAE)
ACTION(SendRealmDatatoUMS)
ACTION(AppShellClearCache)
EXPORT void TrackFormObjEvent(uint64_t code)
{
    log_free("TrackFormObjEvent", strf("%llu", (unsigned long long)code));
}

EXPORT void PAAFEventTracker(uint32_t code) { log_free("PAAFEventTracker", strf("%u", code)); }

EXPORT BOOL QBInfoMessage(const char *title, const char *message)
{
    log_free("QBInfoMessage", strf("%s|%s", S(title), S(message)));
    return 1;
}

EXPORT BOOL QBConfirmMessage(const char *title, const char *message)
{
    log_free("QBConfirmMessage", strf("%s|%s", S(title), S(message)));
    return state_bool("QBConfirmMessage");
}

/* Host commands: logged; the return code comes from the state (absent: 0). */
COMMAND(StartWorksExecuteQBCommand)
COMMAND(StartWorksLaunchBrowserModal)

EXPORT int CreateCompany(const char *name, const char *xml, const int32_t *deselected, int len, void *parent)
{
    char *ids = strdup("");
    for (int i = 0; deselected && i < len; i++) {
        char *next = strf("%s%s%d", ids, i ? "," : "", deselected[i]);
        free(ids);
        ids = next;
    }
    log_free("CreateCompany", strf("%s|%s|%s", S(name), S(xml), ids));
    free(ids);
    return (int)state_int("CreateCompany");
}
