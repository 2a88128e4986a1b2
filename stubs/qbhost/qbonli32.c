/* Plain stand-in of the host program's QBONLI32.DLL: ReadPreferencesFromDB only, answering from
 * dbpref.<name> in the state file (keys in state.c). */
#include "state.h"
#include <stdlib.h>
#include <string.h>

/* No buffer length is passed; SetUp's only caller gives a StringBuilder of capacity 500, so copy
 * at most PREF_MAX bytes, cut at a UTF-8 character boundary. bEncrypt is ignored. */
#define PREF_MAX 499

EXPORT void ReadPreferencesFromDB(const char *name, char *value, BOOL encrypt)
{
    char *k = strf("dbpref.%s", S(name)), *v = state_str(k);
    size_t n = strlen(v);
    if (n > PREF_MAX)
        for (n = PREF_MAX; n && ((unsigned char)v[n] & 0xC0) == 0x80; n--) ;
    if (value) { memcpy(value, v, n); value[n] = 0; }
    free(v);
    free(k);
}
