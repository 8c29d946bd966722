/* Stand-in for LogHelper.dll (the product's logging service, which can't be had here).
 * Appends one line per call, "<level> <message>", to the file named by LOGHELPER_FILE,
 * or to LogHelper.log in the current folder. */
#include <stdio.h>
#include <stdlib.h>
#include <uchar.h>

void LogMessage(int level, const char16_t *message)
{
    const char *path = getenv("LOGHELPER_FILE");
    FILE *file = fopen(path ? path : "LogHelper.log", "a");
    if (!file)
        return;
    fprintf(file, "%d ", level);
    /* UTF-16 to UTF-8 (the surrogate pairs included). */
    for (const char16_t *p = message; p && *p; p++) {
        unsigned c = *p;
        if (c >= 0xD800 && c < 0xDC00 && p[1] >= 0xDC00 && p[1] < 0xE000)
            c = 0x10000 + ((c - 0xD800) << 10) + (*++p - 0xDC00);
        if (c < 0x80)
            fputc(c, file);
        else if (c < 0x800)
            fprintf(file, "%c%c", 0xC0 | c >> 6, 0x80 | (c & 0x3F));
        else if (c < 0x10000)
            fprintf(file, "%c%c%c", 0xE0 | c >> 12, 0x80 | (c >> 6 & 0x3F), 0x80 | (c & 0x3F));
        else
            fprintf(file, "%c%c%c%c", 0xF0 | c >> 18, 0x80 | (c >> 12 & 0x3F), 0x80 | (c >> 6 & 0x3F), 0x80 | (c & 0x3F));
    }
    fputc('\n', file);
    fclose(file);
}
