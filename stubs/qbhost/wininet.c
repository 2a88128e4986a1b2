/* Plain stand-in of wininet.dll: InternetSetOption only, which logs the option and succeeds. */
#include "state.h"
#include <stdlib.h>

EXPORT BOOL InternetSetOption(void *handle, int option, void *buffer, int length)
{
    char *t = strf("%d", option);
    state_log("InternetSetOption", t);
    free(t);
    return 1;
}
