/* Stand-in for Windows' kernel32 on Mono: WritePrivateProfileString alone, which prosses.Write
   calls through DllImport("kernel32"). The build makes it libkernel32.so beside SyleTo.exe. */
#include <ctype.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>

/* Skips the blanks around s[0..n): sets *start to the first other character, returns the length left. */
static size_t trim(const char *s, size_t n, const char **start)
{
    while (n > 0 && isspace((unsigned char)*s)) { s++; n--; }
    while (n > 0 && isspace((unsigned char)s[n - 1])) n--;
    *start = s;
    return n;
}

/* Section and key names compare without regard to case, as on Windows. */
static int same(const char *s, size_t n, const char *name)
{
    return strlen(name) == n && strncasecmp(s, name, n) == 0;
}

/* Writes key=value under [section] of the INI file, creating the file or the section where it is
   missing and replacing the key's value where it stands; every other line stays. Returns 1 on
   success and 0 when the file can't be written. */
int WritePrivateProfileString(const char *section, const char *key, const char *value, const char *file)
{
    char *old = NULL;
    size_t size = 0;
    FILE *in = fopen(file, "rb");
    if (in) {
        fseek(in, 0, SEEK_END);
        size = (size_t)ftell(in);
        rewind(in);
        old = malloc(size + 1);
        size = fread(old, 1, size, in);
        fclose(in);
    }
    FILE *out = fopen(file, "wb");
    if (!out) {
        free(old);
        return 0;
    }
    int inSection = 0, done = 0;
    for (char *line = old, *end = old + size, *next; line < end; line = next) {
        next = memchr(line, '\n', end - line);
        next = next ? next + 1 : end;
        const char *text, *name;
        size_t n = trim(line, next - line, &text);
        if (n > 0 && text[0] == '[') {
            if (inSection && !done) {
                fprintf(out, "%s=%s\n", key, value);
                done = 1;
            }
            const char *close = memchr(text, ']', n);
            size_t length = close ? trim(text + 1, close - text - 1, &name) : 0;
            inSection = close && same(name, length, section);
        } else if (inSection && !done) {
            const char *equals = memchr(text, '=', n);
            size_t length = equals ? trim(text, equals - text, &name) : 0;
            if (equals && same(name, length, key)) {
                fprintf(out, "%s=%s\n", key, value);
                done = 1;
                continue;
            }
        }
        fwrite(line, 1, next - line, out);
    }
    if (!done) {
        if (size > 0 && old[size - 1] != '\n') fputc('\n', out);
        if (!inSection) fprintf(out, "[%s]\n", section);
        fprintf(out, "%s=%s\n", key, value);
    }
    free(old);
    return fclose(out) == 0;
}
