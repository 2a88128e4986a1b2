/* Plain stand-in of the host program's qbmas32.dll: the two BSTR-returning getters SetUp calls,
 * answering from the state file (keys in state.c). Mono frees the returned BSTR. */
#include "state.h"
#include <stdlib.h>

static BSTR bstr_of(const char *key)
{
    char *v = state_str(key);
    BSTR b = bstr_from_utf8(v);
    free(v);
    return b;
}

EXPORT BSTR GetIPPEmail(void) { return bstr_of("GetIPPEmail"); }
EXPORT BSTR GetCompanyFileAuthId(void) { return bstr_of("GetCompanyFileAuthId"); }
