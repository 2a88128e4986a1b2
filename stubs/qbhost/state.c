/* Plain stand-in of the host program's native DLLs: the shared state file and string helpers,
 * linked into every stand-in library (FeaturesBridge.DLL/.dll, RealmMgmt.DLL, qbmas32.dll,
 * wininet.dll). There is no host logic: every answer comes from the state file.
 *
 * State file: $HOST_STATE_FILE, default "host.state" in the working folder. One key=value per
 * line, split at the first '='. It is read fresh on every call. A getter answers with the value
 * of the LAST line with its key; no line (or no file) gives false, 0 or "". Bools are true for
 * "1" or "true" (any case). Setters replace the key's line (else append); calls that only happen
 * append `log=<Export>:<text>` (arguments joined with '|'). CR/LF in written text become spaces.
 * Arguments not named below are ignored. Every reader and writer, native or managed
 * (HostStubs.HostState), holds flock on "<state file>.lock" (shared to read, exclusive to write),
 * so a thread's rewrite never drops or half-shows another thread's write.
 *
 * Keys read (string, bool or int, named after the export):
 *   FeaturesBridge  strings: GetLicenseNumber GetIndustryName GetLegalAddress GetPhoneNumber
 *                   GetCompanyType GetMMAUserIdOfRealm GetCompanyFileName GetRealmId
 *                   GetSyncPreFillUserName
 *                   GetTheAdminEmailID (ref BSTR)
 *                   GetQBInstalledEmailId (IntPtr out; true only when non-empty)
 *                   GetOCDVersionValueFromMessageDB / GetOCDVersionValueFromMessageDB.payment
 *                   (by isPayment)
 *                   bools: UserHasMAS IsPaaFEnabled (1-byte) CanShowIPPWindow
 *                   IsSupportedSKUForEcosysytem IsAdminUser IsDataSyncSetupComplete
 *                   IsSampleCompanyFile IsSingleLicense IsSecondaryAccountToBeUsed
 *                   checkifRealmMergeisEnabled OIIDuringCreateCompany
 *                   checkIfCoreOrPayrollGrantExits IsGuestUserWorkflowDisabledFromDCE
 *                   IsUserMMAAndSuperAdminOfInputRealm (status left as passed)
 *                   QBConfirmMessage (the user's answer; also logged)
 *                   ints: return codes of the logged host commands StartWorksExecuteQBCommand
 *                   StartWorksLaunchBrowserModal (0 = success), CreateCompany (> 0 = success)
 *   RealmMgmt       ints: GetSomeoneElseRemindMeDays GetTotalSkipDays
 *                   GetSourceWorkflow (ref BSTR)
 *                   bools: OnlyLimitedSkipForAdmin (1-byte) IsOIIRealmMgmtEnabled
 *                   IsRealmReclaimEnabled preConditionChecksForRealmReClaim isReLoginEnabled
 *                   IsRealmCleanUpEnabled
 *   qbmas32         GetIPPEmail GetCompanyFileAuthId (BSTR returns)
 *
 * Prefixed keys (written and read back):
 *   userpref.<name>            WriteUserPreferencesToDB writes, ReadUserDBPreferences reads (BSTR)
 *   dbpref.<name>              SetDBPrefFlag writes
 *   profile.<section>.<key>    GetQBDataPrivateProfileInt reads (int)
 *
 * Keys written by setters:
 *   SetVersionToDB / SetVersionToDB.payment   SetVersionToDB(version, isPayment)
 *   UpdateCFOIIFlag_LastLoggedInDate=1|0  UpdateCFOIIFlag_LastLoggedInDate(realmCreateWorkflow)
 *   UpdateCFOIIFlag_RealmReClaimDate=1, UpdateCFOIIFlag_RealmCreatedDetails=1, and
 *   <Export>=<argument> for SetPaafStatusFromESI SetIPNPaymentInfoFromESI SetIpnEmail
 *   SetMerchantOrderID UpdateSourceforOIISign setReLoginState (RealmMgmt)
 *
 * Lines appended as log=<Export>:<text>:
 *   FeaturesBridge  TrackFormObjEvent PAAFEventTracker TrackUserSelection TrackLoginSync
 *                   TrackOIIRealmMerge TrackROAE SendRealmDatatoUMS AppShellClearCache
 *                   QBInfoMessage(title|message) QBConfirmMessage(title|message), and the
 *                   host commands StartWorksExecuteQBCommand(cmd)
 *                   StartWorksLaunchBrowserModal(url) CreateCompany(name|xml|deselected,ids)
 *   RealmMgmt       CheckAndUpdateQBDTGrant
 *   wininet         InternetSetOption(option)
 */
#define _GNU_SOURCE
#include "state.h"
#include <stdarg.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <fcntl.h>
#include <sys/file.h>
#include <unistd.h>

static const char *state_path(void)
{
    const char *p = getenv("HOST_STATE_FILE");
    return p && *p ? p : "host.state";
}

static int lock_state(int op)
{
    char *p = strf("%s.lock", state_path());
    int fd = open(p, O_RDWR | O_CREAT | O_CLOEXEC, 0644);
    free(p);
    if (fd >= 0) flock(fd, op);
    return fd;
}

static void unlock_state(int fd)
{
    if (fd >= 0) close(fd);
}

char *strf(const char *fmt, ...)
{
    char *s = NULL;
    va_list ap;
    va_start(ap, fmt);
    if (vasprintf(&s, fmt, ap) < 0) s = NULL;
    va_end(ap);
    return s;
}

/* Whole file as a NUL-terminated buffer, NULL when it cannot be read. */
static char *slurp(void)
{
    FILE *f = fopen(state_path(), "rb");
    if (!f) return NULL;
    size_t len = 0, cap = 4096, n;
    char *buf = malloc(cap);
    while (buf && (n = fread(buf + len, 1, cap - len - 1, f)) > 0) {
        len += n;
        if (cap - len < 2) buf = realloc(buf, cap *= 2);
    }
    fclose(f);
    if (buf) buf[len] = 0;
    return buf;
}

/* Next line of a slurped buffer, cut in place (LF or CRLF); NULL at the end. */
static char *next_line(char **cur)
{
    char *line = *cur, *nl;
    if (!line || !*line) return NULL;
    nl = strchr(line, '\n');
    *cur = nl ? nl + 1 : NULL;
    if (nl) *nl = 0;
    size_t n = strlen(line);
    if (n && line[n - 1] == '\r') line[n - 1] = 0;
    return line;
}

static const char *value_of(const char *line, const char *key)
{
    size_t k = strlen(key);
    return strncmp(line, key, k) == 0 && line[k] == '=' ? line + k + 1 : NULL;
}

/* Copy of s with CR/LF turned into spaces, so a value stays on its line. */
static char *one_line(const char *s)
{
    char *r = strdup(S(s));
    for (char *p = r; *p; p++)
        if (*p == '\r' || *p == '\n') *p = ' ';
    return r;
}

char *state_get(const char *key)
{
    int lock = lock_state(LOCK_SH);
    char *buf = slurp(), *cur = buf, *line;
    const char *v, *found = NULL;
    unlock_state(lock);
    if (!buf) return NULL;
    while ((line = next_line(&cur)))
        if ((v = value_of(line, key))) found = v;
    char *r = found ? strdup(found) : NULL;
    free(buf);
    return r;
}

char *state_str(const char *key)
{
    char *v = state_get(key);
    return v ? v : strdup("");
}

BOOL state_bool(const char *key)
{
    char *v = state_get(key);
    BOOL r = v && (strcmp(v, "1") == 0 || strcasecmp(v, "true") == 0);
    free(v);
    return r;
}

long long state_int(const char *key)
{
    char *v = state_get(key);
    long long r = v ? strtoll(v, NULL, 10) : 0;
    free(v);
    return r;
}

void state_set(const char *key, const char *value)
{
    int lock = lock_state(LOCK_EX);
    char *buf = slurp(), *cur = buf, *line, *val = one_line(value);
    int done = 0;
    FILE *f = fopen(state_path(), "wb");
    if (f) {
        while ((line = next_line(&cur))) {
            if (!value_of(line, key)) fprintf(f, "%s\n", line);
            else if (!done++) fprintf(f, "%s=%s\n", key, val);
        }
        if (!done) fprintf(f, "%s=%s\n", key, val);
        fclose(f);
    }
    unlock_state(lock);
    free(val);
    free(buf);
}

void state_log(const char *name, const char *text)
{
    char *t = one_line(text);
    int lock = lock_state(LOCK_EX);
    FILE *f = fopen(state_path(), "a+b");
    if (f) {
        if (fseek(f, -1, SEEK_END) == 0 && fgetc(f) != '\n') fputc('\n', f);
        fprintf(f, "log=%s:%s\n", name, t);
        fclose(f);
    }
    unlock_state(lock);
    free(t);
}

/* Mono on Linux keeps a BSTR as one malloc'd block: uint32 byte length, UTF-16 text, 2 NUL
 * bytes; the BSTR points past the length. Mono frees it with free(bstr - 4). */
BSTR bstr_from_utf8(const char *s)
{
    const unsigned char *p = (const unsigned char *)S(s);
    size_t n = strlen((const char *)p);
    char *block = malloc(4 + 2 * (2 * n + 1));   /* at most 2 units per input byte */
    uint16_t *w = (uint16_t *)(block + 4), *o = w;
    while (*p) {
        uint32_t c = *p++;
        int more = c >= 0xF0 ? 3 : c >= 0xE0 ? 2 : c >= 0xC0 ? 1 : 0;
        if (c >= 0x80 && !more) c = 0xFFFD;      /* stray continuation byte */
        else if (more) c &= 0x3F >> more;
        while (more-- > 0) {
            if ((*p & 0xC0) != 0x80) { c = 0xFFFD; break; }
            c = (c << 6) | (*p++ & 0x3F);
        }
        if (c > 0xFFFF) { c -= 0x10000; *o++ = 0xD800 | (c >> 10); *o++ = 0xDC00 | (c & 0x3FF); }
        else *o++ = (uint16_t)c;
    }
    *o = 0;
    *(uint32_t *)block = (uint32_t)((o - w) * 2);
    return w;
}

void bstr_free(BSTR b)
{
    if (b) free((char *)b - 4);
}

/* For `ref string` BStr params: Mono does not free the BSTR it passed in once the callee
 * replaces it, so free the old one here, as SysFreeString would. */
void bstr_replace(BSTR *pp, char *utf8)
{
    if (pp) {
        bstr_free(*pp);
        *pp = bstr_from_utf8(utf8);
    }
    free(utf8);
}
