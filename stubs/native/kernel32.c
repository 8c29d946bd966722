/* Stand-in for the INI calls of kernel32 (GetPrivateProfileString, WritePrivateProfileString):
 * real reading and writing of INI files. As on Windows, sections and keys match without regard to
 * case, blanks around names and values are dropped and lines starting with ';' are comments. */
#include <ctype.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>

/* Drops the blanks at both ends (in place) and returns the start. */
static char *trim(char *s)
{
    while (isspace((unsigned char)*s))
        s++;
    char *end = s + strlen(s);
    while (end > s && isspace((unsigned char)end[-1]))
        *--end = '\0';
    return s;
}

/* For a section header "[name]" returns the name (changing the line), else NULL. */
static char *section_of(char *line)
{
    char *s = trim(line), *close = strchr(s, ']');
    if (*s != '[' || !close)
        return NULL;
    *close = '\0';
    return trim(s + 1);
}

/* For "key=value" returns the key and sets *value (changing the line), else NULL. */
static char *key_of(char *line, char **value)
{
    char *s = trim(line), *equals = strchr(s, '=');
    if (*s == ';' || !equals)
        return NULL;
    *equals = '\0';
    *value = trim(equals + 1);
    return trim(s);
}

/* Fills ret with the value, or with def when the file, section or key is missing; returns the
 * length written, at most size - 1. */
int32_t GetPrivateProfileString(const char *section, const char *key, const char *def, char *ret, int size, const char *file)
{
    char line[4096], *name, *value, *found = NULL;
    int in_section = 0;
    FILE *in = fopen(file, "r");
    while (in && !found && fgets(line, sizeof line, in)) {
        if ((name = section_of(line)))
            in_section = !strcasecmp(name, section);
        else if (in_section && (name = key_of(line, &value)) && !strcasecmp(name, key))
            found = value;
    }
    const char *text = found ? found : def ? def : "";
    size_t length = strlen(text);
    if (length > (size_t)size - 1)
        length = size - 1;
    memcpy(ret, text, length);
    ret[length] = '\0';
    if (in)
        fclose(in);
    return (int32_t)length;
}

/* Sets key=value in the section (adding the section or key where missing, creating the file);
 * a NULL value deletes the key, a NULL key deletes the section. Returns 0 on failure. */
int32_t WritePrivateProfileString(const char *section, const char *key, const char *value, const char *file)
{
    char *text = NULL;
    FILE *in = fopen(file, "rb");
    if (in) {
        fseek(in, 0, SEEK_END);
        long length = ftell(in);
        rewind(in);
        text = calloc(length + 1, 1);
        length = (long)fread(text, 1, length, in);
        fclose(in);
    }
    FILE *out = fopen(file, "w");
    if (!out) {
        free(text);
        return 0;
    }
    int in_section = 0, seen = 0, done = !key || !value;
    for (char *line = text, *next; line && *line; line = next) {
        char scratch[4096], *name, *old;
        next = strchr(line, '\n');
        if (next)
            *next++ = '\0';
        snprintf(scratch, sizeof scratch, "%s", line);
        if ((name = section_of(scratch))) {
            if (in_section && !done) {
                fprintf(out, "%s=%s\n", key, value);
                done = 1;
            }
            in_section = !strcasecmp(name, section);
            seen |= in_section;
            if (in_section && !key)
                continue;
        } else if (in_section && (!key || ((name = key_of(scratch, &old)) && !strcasecmp(name, key)))) {
            if (!done) {
                fprintf(out, "%s=%s\n", key, value);
                done = 1;
            }
            continue;
        }
        fprintf(out, "%s\n", line);
    }
    if (!done) {
        if (!seen)
            fprintf(out, "[%s]\n", section);
        fprintf(out, "%s=%s\n", key, value);
    }
    fclose(out);
    free(text);
    return 1;
}
