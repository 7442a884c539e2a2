/* Stand-in for the two kernel32 calls the service makes: GetPrivateProfileString reads a real INI
 * file (section and key matched without regard to case, default when absent, value truncated to the
 * buffer); SetThreadExecutionState keeps the state and returns the previous one. */
#include <ctype.h>
#include <stdio.h>
#include <string.h>
#include <strings.h>

static unsigned int execution_state = 0x80000000u;

unsigned int SetThreadExecutionState(unsigned int state)
{
    unsigned int previous = execution_state;
    execution_state = state;
    return previous;
}

static char *trim(char *s)
{
    char *end;
    while (isspace((unsigned char)*s)) s++;
    end = s + strlen(s);
    while (end > s && isspace((unsigned char)end[-1])) *--end = '\0';
    return s;
}

static int copy_out(const char *value, char *out, int size)
{
    int n;
    if (size <= 0) return 0;
    n = (int)strlen(value);
    if (n > size - 1) n = size - 1;
    memcpy(out, value, n);
    out[n] = '\0';
    return n;
}

int GetPrivateProfileString(const char *section, const char *key, const char *def, char *out, int size, const char *path)
{
    char line[4096], *s, *eq;
    int in_section = 0;
    FILE *f = fopen(path, "r");
    if (f != NULL) {
        while (fgets(line, sizeof line, f) != NULL) {
            s = trim(line);
            if (*s == '[') {
                char *close = strchr(s, ']');
                if (close) *close = '\0';
                in_section = strcasecmp(trim(s + 1), section) == 0;
            } else if (in_section && *s != ';' && (eq = strchr(s, '=')) != NULL) {
                *eq = '\0';
                if (strcasecmp(trim(s), key) == 0) {
                    fclose(f);
                    return copy_out(trim(eq + 1), out, size);
                }
            }
        }
        fclose(f);
    }
    return copy_out(def ? def : "", out, size);
}
