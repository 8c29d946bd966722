/* Stand-in for LogHelper.dll (the product's logging service, which can't be had here).
 * Appends one line per call, "<level> <message>", to the file named by LOGHELPER_FILE,
 * or to LogHelper.log in the current folder. */
#include <stdlib.h>
#include "utf16.h"

void LogMessage(int level, const char16_t *message)
{
    const char *path = getenv("LOGHELPER_FILE");
    FILE *file = fopen(path ? path : "LogHelper.log", "a");
    if (!file)
        return;
    fprintf(file, "%d ", level);
    fput_utf16(message, file);
    fputc('\n', file);
    fclose(file);
}
