/* Shared by the stand-ins that take or hand back UTF-16 text (LogHelper, SmartAudioUITrans,
 * MessageCenterICU). */
#include <stdbool.h>
#include <stdio.h>
#include <uchar.h>

/* Writes UTF-16 text to file as UTF-8 (the surrogate pairs included). */
static void fput_utf16(const char16_t *text, FILE *file)
{
    for (const char16_t *p = text; p && *p; p++) {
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
}

/* Puts one UTF-16 unit, little-endian, at byte *at of out (size bytes) and moves *at past it;
 * false when it does not fit. */
static bool put_utf16(unsigned char *out, int size, int *at, unsigned unit)
{
    if (*at + 2 > size)
        return false;
    out[(*at)++] = unit & 0xFF;
    out[(*at)++] = unit >> 8;
    return true;
}
