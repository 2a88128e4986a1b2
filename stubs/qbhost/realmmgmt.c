/* Plain stand-in of the host program's RealmMgmt.DLL: only the exports SetUp calls, answering
 * from the state file (keys in state.c). */
#include "state.h"

#define FLAG(name) EXPORT BOOL name(void) { return state_bool(#name); }

EXPORT int GetSomeoneElseRemindMeDays(void) { return (int)state_int("GetSomeoneElseRemindMeDays"); }
EXPORT int GetTotalSkipDays(BOOL status) { return (int)state_int("GetTotalSkipDays"); }
EXPORT BOOL1 OnlyLimitedSkipForAdmin(void) { return state_bool("OnlyLimitedSkipForAdmin") ? 1 : 0; }
FLAG(IsOIIRealmMgmtEnabled)
FLAG(IsRealmReclaimEnabled)
FLAG(preConditionChecksForRealmReClaim)
FLAG(isReLoginEnabled)
FLAG(IsRealmCleanUpEnabled)

/* ref BSTR: the BSTR Mono passed in is replaced by a new one. */
EXPORT void GetSourceWorkflow(BSTR *workflow) { bstr_replace(workflow, state_str("GetSourceWorkflow")); }

EXPORT void setReLoginState(const char *state) { state_set("setReLoginState", S(state)); }
EXPORT void CheckAndUpdateQBDTGrant(void) { state_log("CheckAndUpdateQBDTGrant", ""); }
