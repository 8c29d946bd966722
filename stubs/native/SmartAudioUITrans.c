/* Stand-in for SmartAudioUITrans.dll (the product's bridge to its save folders and per-user
 * registry settings, which can't be had here): the exports RaldeTro's BaseHelper reaches.
 * Everything lives in the data folder named by RALDETRO_DATA_DIR, or ~/.local/share/RaldeTro:
 * recordings in its "media" folder, texts in its "text" folder, and the settings, one
 * "<path>\<item>=<value>" line each (UTF-8), in its file "registry.txt"; as in the registry, names
 * match without regard to case. A setting never stored reads as absent (false). */
#define _GNU_SOURCE
#include <errno.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <sys/stat.h>
#include "utf16.h"

#define MAX_NAME 1024 /* BaseHelper.MAX_NAME, the size of the path buffers */

/* Writes "<data folder>/<name>" into out; false when it does not fit. */
static bool data_path(char *out, size_t size, const char *name)
{
    const char *dir = getenv("RALDETRO_DATA_DIR"), *home = getenv("HOME");
    int n = dir ? snprintf(out, size, "%s/%s", dir, name)
                : snprintf(out, size, "%s/.local/share/RaldeTro/%s", home ? home : ".", name);
    return n >= 0 && (size_t)n < size;
}

/* Creates the folder and its missing parents; true when it is there afterwards. */
static bool make_folders(char *path)
{
    for (char *p = path + 1; *p; p++)
        if (*p == '/') {
            *p = '\0';
            mkdir(path, 0755);
            *p = '/';
        }
    return !mkdir(path, 0755) || errno == EEXIST;
}

int CreateSmartAudioPath(void)
{
    char path[MAX_NAME];
    return data_path(path, sizeof path, "text") && make_folders(path)
        && data_path(path, sizeof path, "media") && make_folders(path);
}

/* The folders without a trailing separator: BaseHelper appends one. UTF-8, as BaseHelper decodes
 * them (Encoding.Default). */
int GetSmartAudioTextPath(char *str) { return data_path(str, MAX_NAME, "text"); }
int GetSmartAudioMediaPath(char *str) { return data_path(str, MAX_NAME, "media"); }

/* The setting name "<path>\<item>" in UTF-8 (the caller frees it). */
static char *key_of(const char16_t *path, const char16_t *item)
{
    char *key;
    size_t size;
    FILE *stream = open_memstream(&key, &size);
    fput_utf16(path, stream);
    fputc('\\', stream);
    fput_utf16(item, stream);
    fclose(stream);
    return key;
}

/* The stored value of key (the caller frees it), or NULL when it is absent. */
static char *store_get(const char *key)
{
    char file[MAX_NAME], *line = NULL, *found = NULL;
    size_t size = 0, length = strlen(key);
    FILE *in = data_path(file, sizeof file, "registry.txt") ? fopen(file, "r") : NULL;
    while (in && !found && getline(&line, &size, in) > 0)
        if (!strncasecmp(line, key, length) && line[length] == '=') {
            line[strcspn(line, "\n")] = '\0';
            found = strdup(line + length + 1);
        }
    if (in)
        fclose(in);
    free(line);
    return found;
}

/* Stores key=value: the file keeps its other lines, the old line of key is replaced. */
static bool store_set(const char *key, const char *value)
{
    char folder[MAX_NAME], file[MAX_NAME], *line = NULL, *kept;
    size_t size = 0, keptSize, length = strlen(key);
    if (!data_path(folder, sizeof folder, "") || !make_folders(folder) || !data_path(file, sizeof file, "registry.txt"))
        return false;
    FILE *in = fopen(file, "r"), *keep = open_memstream(&kept, &keptSize);
    while (in && getline(&line, &size, in) > 0)
        if (strncasecmp(line, key, length) || line[length] != '=')
            fputs(line, keep);
    if (in)
        fclose(in);
    fprintf(keep, "%s=%s\n", key, value);
    fclose(keep);
    free(line);
    FILE *out = fopen(file, "w");
    bool written = out && fputs(kept, out) >= 0;
    if (out)
        written = !fclose(out) && written;
    free(kept);
    return written;
}

bool GetCurUserRegistInt(const char16_t *path, const char16_t *item, int *value)
{
    char *key = key_of(path, item), *found = store_get(key);
    if (found)
        *value = atoi(found);
    free(key);
    free(found);
    return found != NULL;
}

bool SetCurUserRegistInt(const char16_t *path, const char16_t *item, int value)
{
    char *key = key_of(path, item), text[16];
    snprintf(text, sizeof text, "%d", value);
    bool stored = store_set(key, text);
    free(key);
    return stored;
}

/* Hands the value back as UTF-16LE within length bytes, as the caller decodes it (Encoding.Unicode,
 * every NUL dropped), NUL-terminated when there is room; false when it is absent or does not fit. */
bool GetCurUserRegistValue(const char16_t *path, const char16_t *item, unsigned char *value, int length)
{
    char *key = key_of(path, item), *found = store_get(key);
    bool fits = found != NULL;
    int at = 0;
    for (const unsigned char *p = (const unsigned char *)found; fits; p++) {
        unsigned c = *p, extra = c >= 0xF0 ? 3 : c >= 0xE0 ? 2 : c >= 0xC0 ? 1 : 0;
        for (c &= extra ? 0x3F >> extra : 0x7F; extra && p[1]; extra--)
            c = c << 6 | (*++p & 0x3F);
        fits = c < 0x10000 ? put_utf16(value, length, &at, c) || (!c && at == length)
                           : put_utf16(value, length, &at, 0xD800 + ((c - 0x10000) >> 10))
                               && put_utf16(value, length, &at, 0xDC00 + (c & 0x3FF));
        if (!c)
            break;
    }
    free(key);
    free(found);
    return fits;
}

/* Stores the UTF-16LE text of value, up to its first NUL or length bytes. */
bool SetCurUserRegistValue(const char16_t *path, const char16_t *item, const unsigned char *value, int length)
{
    char16_t text[length / 2 + 1];
    int n = 0;
    while (n < length / 2 && (text[n] = value[2 * n] | value[2 * n + 1] << 8))
        n++;
    text[n] = 0;
    char *key = key_of(path, item), *utf8;
    size_t size;
    FILE *stream = open_memstream(&utf8, &size);
    fput_utf16(text, stream);
    fclose(stream);
    bool stored = store_set(key, utf8);
    free(key);
    free(utf8);
    return stored;
}
