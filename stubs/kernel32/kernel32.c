/*
 * Stand-in for the INI-file functions of kernel32.dll (GetPrivateProfileString,
 * WritePrivateProfileString) that 008 calls, for Mono, which has none: libkernel32.so. It keeps
 * the Windows rules: sections and keys match without regard to case, a missing value gives the
 * default, writing a null value deletes the key and a null key the whole section. Backslashes in
 * the file's path are taken as separators.
 */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>

#define MAX_LINES 4096
#define LINE 1024

static void unix_path(const char *in, char *out, size_t size)
{
    size_t i;
    for (i = 0; in[i] && i + 1 < size; i++)
        out[i] = in[i] == '\\' ? '/' : in[i];
    out[i] = 0;
}

static char *trim(char *s)
{
    char *end;
    while (*s == ' ' || *s == '\t')
        s++;
    end = s + strlen(s);
    while (end > s && (end[-1] == ' ' || end[-1] == '\t' || end[-1] == '\r' || end[-1] == '\n'))
        *--end = 0;
    return s;
}

static int load(const char *file, char lines[][LINE])
{
    char path[LINE];
    int count = 0;
    FILE *f;
    unix_path(file, path, sizeof path);
    f = fopen(path, "r");
    if (!f)
        return 0;
    while (count < MAX_LINES && fgets(lines[count], LINE, f))
    {
        char *line = trim(lines[count]);
        memmove(lines[count++], line, strlen(line) + 1);
    }
    fclose(f);
    return count;
}

/* The line of [section], or -1. */
static int find_section(char lines[][LINE], int count, const char *section)
{
    for (int i = 0; i < count; i++)
    {
        size_t n = strlen(lines[i]);
        if (n >= 2 && lines[i][0] == '[' && lines[i][n - 1] == ']' && strlen(section) == n - 2 && strncasecmp(lines[i] + 1, section, n - 2) == 0)
            return i;
    }
    return -1;
}

/* The line of key= in the section that starts at line s, or -1; *end is where the section ends. */
static int find_key(char lines[][LINE], int count, int s, const char *key, int *end)
{
    int i;
    for (i = s + 1; i < count && lines[i][0] != '['; i++)
    {
        char *eq = strchr(lines[i], '=');
        if (eq && key && (size_t)(eq - lines[i]) >= strlen(key))
        {
            char name[LINE];
            snprintf(name, sizeof name, "%.*s", (int)(eq - lines[i]), lines[i]);
            if (strcasecmp(trim(name), key) == 0)
            {
                *end = i;
                return i;
            }
        }
    }
    *end = i;
    return -1;
}

int GetPrivateProfileString(const char *section, const char *key, const char *def, char *ret, int size, const char *file)
{
    static char lines[MAX_LINES][LINE];
    int count = load(file, lines), s, end, k;
    const char *value = def ? def : "";
    if (section && key && (s = find_section(lines, count, section)) >= 0 && (k = find_key(lines, count, s, key, &end)) >= 0)
        value = trim(strchr(lines[k], '=') + 1);
    if (size <= 0)
        return 0;
    snprintf(ret, size, "%s", value);
    return (int)strlen(ret);
}

int WritePrivateProfileString(const char *section, const char *key, const char *value, const char *file)
{
    static char lines[MAX_LINES][LINE];
    char path[LINE];
    int count, s, end, k, i;
    FILE *f;
    if (!section)
        return 0;
    count = load(file, lines);
    s = find_section(lines, count, section);
    if (s < 0)
    {
        if (!key || !value)
            return 1;
        snprintf(lines[count++], LINE, "[%s]", section);
        s = count - 1;
    }
    k = find_key(lines, count, s, key, &end);
    if (!key)
    {
        memmove(lines[s], lines[end], (size_t)(count - end) * LINE);
        count -= end - s;
    }
    else if (!value)
    {
        if (k >= 0)
        {
            memmove(lines[k], lines[k + 1], (size_t)(count - k - 1) * LINE);
            count--;
        }
    }
    else if (k >= 0)
    {
        snprintf(lines[k], LINE, "%s=%s", key, value);
    }
    else if (count < MAX_LINES)
    {
        memmove(lines[end + 1], lines[end], (size_t)(count - end) * LINE);
        snprintf(lines[end], LINE, "%s=%s", key, value);
        count++;
    }
    unix_path(file, path, sizeof path);
    f = fopen(path, "w");
    if (!f)
        return 0;
    for (i = 0; i < count; i++)
        fprintf(f, "%s\r\n", lines[i]);
    fclose(f);
    return 1;
}
