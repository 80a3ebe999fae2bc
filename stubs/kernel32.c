/*
 * Stand-in for the two INI calls of Windows' kernel32 that both programs make, for Mono on
 * Linux, which has no kernel32. Built to libkernel32.so beside each program's exe.
 * Strings come as UTF-16 and the file is kept as UTF-8 text. Section and key names match
 * without regard to case; backslashes in the path are read as slashes.
 */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <ctype.h>

typedef uint16_t wchar16;

static char *to_utf8(const wchar16 *s)
{
    size_t n = 0, i, o = 0;
    if (!s) return NULL;
    while (s[n]) n++;
    char *out = malloc(n * 3 + 1);
    for (i = 0; i < n; i++) {
        uint32_t c = s[i];
        if (c >= 0xD800 && c < 0xDC00 && i + 1 < n && s[i + 1] >= 0xDC00 && s[i + 1] < 0xE000)
            c = 0x10000 + ((c - 0xD800) << 10) + (s[++i] - 0xDC00);
        if (c < 0x80) out[o++] = c;
        else if (c < 0x800) { out[o++] = 0xC0 | c >> 6; out[o++] = 0x80 | (c & 63); }
        else if (c < 0x10000) { out[o++] = 0xE0 | c >> 12; out[o++] = 0x80 | (c >> 6 & 63); out[o++] = 0x80 | (c & 63); }
        else { out[o++] = 0xF0 | c >> 18; out[o++] = 0x80 | (c >> 12 & 63); out[o++] = 0x80 | (c >> 6 & 63); out[o++] = 0x80 | (c & 63); }
    }
    out[o] = 0;
    return out;
}

/* Writes at most size - 1 UTF-16 units and a terminator; returns the units written. */
static uint32_t from_utf8(const char *s, wchar16 *out, uint32_t size)
{
    const unsigned char *p = (const unsigned char *)s;
    uint32_t o = 0;
    if (size == 0) return 0;
    while (*p) {
        uint32_t c = *p++;
        int more = c >= 0xF0 ? 3 : c >= 0xE0 ? 2 : c >= 0xC0 ? 1 : 0;
        if (more) c &= 0x3F >> more;
        while (more-- && *p) c = c << 6 | (*p++ & 63);
        if (c >= 0x10000) {
            if (o + 2 > size - 1) break;
            out[o++] = 0xD800 + ((c - 0x10000) >> 10);
            out[o++] = 0xDC00 + ((c - 0x10000) & 0x3FF);
        } else {
            if (o + 1 > size - 1) break;
            out[o++] = c;
        }
    }
    out[o] = 0;
    return o;
}

static char *path_of(const wchar16 *file)
{
    char *path = to_utf8(file), *c;
    for (c = path; *c; c++) if (*c == '\\') *c = '/';
    return path;
}

static char *trim(char *s)
{
    char *end;
    while (isspace((unsigned char)*s)) s++;
    end = s + strlen(s);
    while (end > s && isspace((unsigned char)end[-1])) *--end = 0;
    return s;
}

typedef struct { char **line; int count; } Lines;

static Lines read_lines(const char *path)
{
    Lines l = { NULL, 0 };
    char buf[4096];
    FILE *f = fopen(path, "r");
    if (!f) return l;
    while (fgets(buf, sizeof buf, f)) {
        buf[strcspn(buf, "\r\n")] = 0;
        l.line = realloc(l.line, (l.count + 1) * sizeof(char *));
        l.line[l.count++] = strdup(buf);
    }
    fclose(f);
    return l;
}

static void free_lines(Lines *l)
{
    int i;
    for (i = 0; i < l->count; i++) free(l->line[i]);
    free(l->line);
}

/* Index of the line "[section]", or -1. */
static int find_section(Lines *l, const char *section)
{
    int i;
    for (i = 0; i < l->count; i++) {
        char *copy = strdup(l->line[i]), *t = trim(copy);
        size_t n = strlen(t);
        int hit = n >= 2 && t[0] == '[' && t[n - 1] == ']' && (t[n - 1] = 0, strcasecmp(trim(t + 1), section) == 0);
        free(copy);
        if (hit) return i;
    }
    return -1;
}

static int is_section(const char *line)
{
    while (isspace((unsigned char)*line)) line++;
    return *line == '[';
}

/* Index of the key's line in the section starting at start, or -1; *value gets its value. */
static int find_key(Lines *l, int start, const char *key, char **value)
{
    int i;
    for (i = start + 1; i < l->count && !is_section(l->line[i]); i++) {
        char *eq = strchr(l->line[i], '=');
        if (!eq) continue;
        char *name = strndup(l->line[i], eq - l->line[i]);
        int hit = strcasecmp(trim(name), key) == 0;
        free(name);
        if (hit) {
            if (value) *value = eq + 1;
            return i;
        }
    }
    return -1;
}

uint32_t GetPrivateProfileStringW(const wchar16 *section, const wchar16 *key, const wchar16 *def,
                                  wchar16 *ret, uint32_t size, const wchar16 *file)
{
    char *path = path_of(file), *s = to_utf8(section), *k = to_utf8(key), *value = NULL;
    char *d = def ? to_utf8(def) : strdup("");
    Lines l = read_lines(path);
    int at = s && k ? find_section(&l, s) : -1;
    uint32_t n;
    if (at >= 0) find_key(&l, at, k, &value);
    if (value) {
        char *copy = strdup(value);
        n = from_utf8(trim(copy), ret, size);
        free(copy);
    } else {
        n = from_utf8(d, ret, size);
    }
    free_lines(&l);
    free(path); free(s); free(k); free(d);
    return n;
}

/* A null value removes the key. */
int WritePrivateProfileStringW(const wchar16 *section, const wchar16 *key, const wchar16 *val,
                               const wchar16 *file)
{
    char *path = path_of(file), *s = to_utf8(section), *k = to_utf8(key), *v = to_utf8(val), *entry = NULL;
    Lines l = read_lines(path);
    int at = find_section(&l, s), i, ok = 0;
    FILE *f;
    if (v) {
        entry = malloc(strlen(k) + strlen(v) + 2);
        sprintf(entry, "%s=%s", k, v);
    }
    f = fopen(path, "w");
    if (f) {
        int line = at >= 0 ? find_key(&l, at, k, NULL) : -1, end = at;
        if (at >= 0)
            for (i = at + 1; i < l.count && !is_section(l.line[i]); i++)
                if (*trim(l.line[i])) end = i;
        for (i = 0; i < l.count; i++) {
            if (i == line) {
                if (entry) fprintf(f, "%s\n", entry);
                continue;
            }
            fprintf(f, "%s\n", l.line[i]);
            if (i == end && line < 0 && entry) fprintf(f, "%s\n", entry);
        }
        if (at < 0 && entry) fprintf(f, "%s[%s]\n%s\n", l.count ? "\n" : "", s, entry);
        ok = fclose(f) == 0;
    }
    free_lines(&l);
    free(path); free(s); free(k); free(v); free(entry);
    return ok;
}
