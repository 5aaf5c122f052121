/* Stand-in for kernel32's INI functions on machines without Windows: built as libkernel32.so,
 * which Mono loads for CommonFunctions' DllImport("kernel32"). It exports the names Mono looks
 * up (W for the CharSet.Unicode imports, A for the 8-bit one) and reads and writes the INI file
 * itself, as far as CommonFunctions calls them. Files are kept in UTF-8. */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>

typedef uint16_t wchar;

/* UTF-16 (as Mono passes CharSet.Unicode strings) to a new UTF-8 string; NULL gives "". */
static char *utf8(const wchar *w)
{
    size_t n = 0;
    while (w && w[n]) n++;
    char *s = malloc(n * 3 + 1), *p = s;
    for (size_t i = 0; i < n; i++) {
        uint32_t c = w[i];
        if (c >= 0xD800 && c < 0xDC00 && i + 1 < n) c = 0x10000 + ((c - 0xD800) << 10) + (w[++i] - 0xDC00);
        if (c < 0x80) *p++ = c;
        else if (c < 0x800) { *p++ = 0xC0 | c >> 6; *p++ = 0x80 | (c & 0x3F); }
        else if (c < 0x10000) { *p++ = 0xE0 | c >> 12; *p++ = 0x80 | (c >> 6 & 0x3F); *p++ = 0x80 | (c & 0x3F); }
        else { *p++ = 0xF0 | c >> 18; *p++ = 0x80 | (c >> 12 & 0x3F); *p++ = 0x80 | (c >> 6 & 0x3F); *p++ = 0x80 | (c & 0x3F); }
    }
    *p = 0;
    return s;
}

/* Copies UTF-8 s into buf as UTF-16, cut to size - 1 units and terminated; returns the units copied. */
static int utf16(const char *s, wchar *buf, int size)
{
    const unsigned char *p = (const unsigned char *)s;
    int n = 0;
    while (*p) {
        uint32_t c = *p++;
        int more = c >= 0xF0 ? 3 : c >= 0xE0 ? 2 : c >= 0xC0 ? 1 : 0;
        if (more) c &= 0x3F >> more;
        while (more-- && (*p & 0xC0) == 0x80) c = c << 6 | (*p++ & 0x3F);
        if (c >= 0x10000) {
            if (n + 2 > size - 1) break;
            buf[n++] = 0xD800 + ((c - 0x10000) >> 10);
            buf[n++] = 0xDC00 + ((c - 0x10000) & 0x3FF);
        } else {
            if (n + 1 > size - 1) break;
            buf[n++] = c;
        }
    }
    if (size > 0) buf[n] = 0;
    return n;
}

/* The whole file as a new string, or NULL when it can't be read. */
static char *slurp(const char *path)
{
    FILE *f = fopen(path, "rb");
    if (!f) return NULL;
    fseek(f, 0, SEEK_END);
    long len = ftell(f);
    rewind(f);
    char *text = malloc(len + 1);
    text[fread(text, 1, len, f)] = 0;
    fclose(f);
    return text;
}

/* Looks up key in [sec] of text. Found: *val is where its value starts, *end where its line ends,
 * and 1 is returned. Else 0, with *end where a new key line goes (after the section's last line),
 * or NULL when there is no such section. */
static int lookup(char *text, const char *sec, const char *key, char **val, char **end)
{
    int in = 0;
    *end = NULL;
    for (char *p = text; *p;) {
        char *eol = p + strcspn(p, "\r\n"), *next = eol + strspn(eol, "\r\n");
        char *s = p + strspn(p, " \t");
        if (*s == '[') {
            if (in) return 0;
            char *close = memchr(s, ']', eol - s);
            in = close && (size_t)(close - s - 1) == strlen(sec) && !strncasecmp(s + 1, sec, close - s - 1);
            if (in) *end = next;
        } else if (in) {
            char *eq = memchr(s, '=', eol - s), *k = eq;
            while (k && k > s && (k[-1] == ' ' || k[-1] == '\t')) k--;
            if (k && (size_t)(k - s) == strlen(key) && !strncasecmp(s, key, k - s)) {
                *val = eq + 1 + strspn(eq + 1, " \t");
                *end = eol;
                return 1;
            }
            *end = next;
        }
        p = next;
    }
    return 0;
}

int WritePrivateProfileStringW(const wchar *wsec, const wchar *wkey, const wchar *wval, const wchar *wpath)
{
    char *sec = utf8(wsec), *key = utf8(wkey), *val = utf8(wval), *path = utf8(wpath);
    char *text = slurp(path), *from, *to;
    if (!text) text = calloc(1, 1);
    int found = lookup(text, sec, key, &from, &to);
    char *sec_end = to;
    if (!found) from = to = sec_end ? sec_end : text + strlen(text);
    const char *nl = !found && from > text && from[-1] != '\n' ? "\n" : "";
    FILE *f = fopen(path, "wb");
    int ok = f != NULL;
    if (ok) {
        fwrite(text, 1, from - text, f);
        if (found) fputs(val, f);
        else if (sec_end) fprintf(f, "%s%s=%s\n", nl, key, val);
        else fprintf(f, "%s[%s]\n%s=%s\n", nl, sec, key, val);
        fputs(to, f);
        fclose(f);
    }
    free(sec); free(key); free(val); free(path); free(text);
    return ok;
}

int GetPrivateProfileStringW(const wchar *wsec, const wchar *wkey, const wchar *wdef, wchar *buf, int size, const wchar *wpath)
{
    char *sec = utf8(wsec), *key = utf8(wkey), *def = utf8(wdef), *path = utf8(wpath);
    char *text = slurp(path), *val = def, *end;
    if (text && lookup(text, sec, key, &val, &end)) {
        while (end > val && (end[-1] == ' ' || end[-1] == '\t')) end--;
        *end = 0;
    }
    int n = utf16(val, buf, size);
    free(sec); free(key); free(def); free(path); free(text);
    return n;
}

int GetPrivateProfileSectionNamesA(char *buf, int size, const char *path)
{
    char *text = slurp(path);
    int n = 0;
    for (char *p = text; p && *p; p += strcspn(p, "\r\n"), p += strspn(p, "\r\n")) {
        char *s = p + strspn(p, " \t"), *eol = p + strcspn(p, "\r\n");
        char *close = *s == '[' ? memchr(s, ']', eol - s) : NULL;
        if (!close) continue;
        int len = close - s - 1;
        if (n + len + 2 > size) break;
        memcpy(buf + n, s + 1, len);
        buf[n + len] = 0;
        n += len + 1;
    }
    if (size > 0) buf[n] = 0;
    free(text);
    return n;
}
