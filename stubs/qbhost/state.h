/* Plain stand-in of the host program's native DLLs: shared helpers (state file, strings, BSTR).
 * See state.c for the state file format and the full list of keys. */
#ifndef QBHOST_STATE_H
#define QBHOST_STATE_H

#include <stdint.h>

#define EXPORT __attribute__((visibility("default")))
#define S(x) ((x) ? (x) : "")          /* a managed null string arrives as NULL */

typedef int32_t BOOL;                  /* bool without MarshalAs: 4 bytes */
typedef uint8_t BOOL1;                 /* [return: MarshalAs(UnmanagedType.I1)] bool: 1 byte */
typedef uint16_t *BSTR;                /* UTF-16 text; uint32 byte length stored just before it */

char *strf(const char *fmt, ...);      /* malloc'd printf */
char *state_get(const char *key);      /* malloc'd value of the last `key=` line, NULL if none */
char *state_str(const char *key);      /* like state_get, but "" when absent */
BOOL state_bool(const char *key);      /* "1" or "true" (any case) */
long long state_int(const char *key);  /* decimal, 0 when absent */
void state_set(const char *key, const char *value);   /* replace the key's line, else append */
void state_log(const char *name, const char *text);   /* append `log=<name>:<text>` */

BSTR bstr_from_utf8(const char *s);    /* malloc'd BSTR, as Mono allocates and frees them */
void bstr_free(BSTR b);
void bstr_replace(BSTR *pp, char *utf8);   /* frees *pp and utf8, stores a new BSTR in *pp */

#endif
