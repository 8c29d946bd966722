/* Shared by the device stand-ins (HwDumpFile, SetColorDll, user32): appends one line per call,
 * "Function(arg,...)", to the file named by STANDIN_TRACE, or to native-trace.log in the current
 * folder. */
#include <stdarg.h>
#include <stdio.h>
#include <stdlib.h>

static void trace(const char *format, ...)
{
    const char *path = getenv("STANDIN_TRACE");
    FILE *file = fopen(path ? path : "native-trace.log", "a");
    if (!file)
        return;
    va_list args;
    va_start(args, format);
    vfprintf(file, format, args);
    va_end(args);
    fputc('\n', file);
    fclose(file);
}
