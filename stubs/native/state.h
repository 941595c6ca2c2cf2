/* Shared by the C stand-ins for advapi32.dll and mpr.dll: the UTF-16 strings that Windows' API
   passes, and the text files, a line a record, that keep their state in the folder that the
   STUBS_STATE environment variable names. */
#define _GNU_SOURCE
#include <errno.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <sys/stat.h>

typedef uint16_t WCHAR;
typedef uint32_t DWORD;

/* UTF-16 to UTF-8, in memory that the caller frees. */
static inline char *utf8(const WCHAR *s)
{
    size_t n = 0;
    while (s && s[n])
        n++;
    char *out = malloc(4 * n + 1), *o = out;
    for (size_t i = 0; i < n; i++) {
        uint32_t c = s[i];
        if (c >= 0xD800 && c < 0xDC00 && i + 1 < n)
            c = 0x10000 + ((c - 0xD800) << 10) + (s[++i] - 0xDC00);
        if (c < 0x80) {
            *o++ = c;
        } else if (c < 0x800) {
            *o++ = 0xC0 | c >> 6;
            *o++ = 0x80 | (c & 0x3F);
        } else if (c < 0x10000) {
            *o++ = 0xE0 | c >> 12;
            *o++ = 0x80 | (c >> 6 & 0x3F);
            *o++ = 0x80 | (c & 0x3F);
        } else {
            *o++ = 0xF0 | c >> 18;
            *o++ = 0x80 | (c >> 12 & 0x3F);
            *o++ = 0x80 | (c >> 6 & 0x3F);
            *o++ = 0x80 | (c & 0x3F);
        }
    }
    *o = 0;
    return out;
}

/* UTF-8 to UTF-16 into out, which has room for strlen(s) + 1 units. */
static inline void utf16(const char *s, WCHAR *out)
{
    const unsigned char *p = (const unsigned char *)s;
    while (*p) {
        uint32_t c = *p++;
        int extra = c >= 0xF0 ? 3 : c >= 0xE0 ? 2 : c >= 0xC0 ? 1 : 0;
        if (extra)
            c &= 0x3F >> extra;
        while (extra-- > 0 && (*p & 0xC0) == 0x80)
            c = c << 6 | (*p++ & 0x3F);
        if (c >= 0x10000) {
            *out++ = 0xD800 + ((c - 0x10000) >> 10);
            c = 0xDC00 + (c & 0x3FF);
        }
        *out++ = c;
    }
    *out = 0;
}

static inline FILE *state(const char *name, const char *mode)
{
    const char *folder = getenv("STUBS_STATE");
    char path[4096];
    if (!folder)
        folder = "/tmp/stubs-state";
    mkdir(folder, 0755);
    snprintf(path, sizeof path, "%s/%s", folder, name);
    return fopen(path, mode);
}

/* Removes the lines of the file whose first field is key, ignoring case as Windows does;
   returns how many it removed. */
static inline int drop(const char *name, const char *key)
{
    FILE *in = state(name, "r");
    if (!in)
        return 0;
    char line[8192], *kept = NULL;
    size_t size = 0, k = strlen(key);
    FILE *out = open_memstream(&kept, &size);
    int removed = 0;
    while (fgets(line, sizeof line, in)) {
        if (strncasecmp(line, key, k) == 0 && line[k] == '\t')
            removed++;
        else
            fputs(line, out);
    }
    fclose(in);
    fclose(out);
    in = state(name, "w");
    fputs(kept, in);
    fclose(in);
    free(kept);
    return removed;
}
