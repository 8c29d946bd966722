/* Stand-in for MessageCenterICU.dll (the product's message formatting library, which can't be had
 * here). GetMultiVarStrForDotnet fills a text pattern with numbers: each {N} becomes nums[N] in
 * plain decimal digits; a {N} with no number (N >= numsLength) stays as it is, since callers
 * replace it themselves afterwards. The language is not used. */
#include <stdint.h>
#include "utf16.h"

/* Writes the result as NUL-terminated UTF-16LE within length bytes, as UITools decodes it
 * (Encoding.Unicode, cut at the first NUL); false when it does not fit. */
bool GetMultiVarStrForDotnet(const char16_t *localStr, const int32_t *nums, int32_t numsLength,
                             const char16_t *language, unsigned char *value, int32_t length)
{
    int at = 0;
    for (const char16_t *p = localStr; *p; p++) {
        const char16_t *q = p + 1;
        int n = 0;
        while (*p == '{' && *q >= '0' && *q <= '9')
            n = n * 10 + (*q++ - '0');
        if (q > p + 1 && *q == '}' && n < numsLength) {
            char digits[12];
            snprintf(digits, sizeof digits, "%d", nums[n]);
            for (char *d = digits; *d; d++)
                if (!put_utf16(value, length, &at, *d))
                    return false;
            p = q;
        }
        else if (!put_utf16(value, length, &at, *p))
            return false;
    }
    return put_utf16(value, length, &at, 0);
}
