/* Stand-in for the Windows shlwapi.dll AssocQueryString call NorvaVia P/Invokes (not the real Windows API).
 * File associations come from the table associations.txt beside this library's bin/ folder
 * (stubs/native/associations.txt): one line per extension, tab separated:
 *   .ext <TAB> friendly application name <TAB> executable <TAB> verbs the application registers (comma separated)
 * Strings arrive as UTF-8 (Mono marshals CharSet.Auto as Ansi off Windows). */
/* link: -ldl */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <libgen.h>
#include <stdint.h>
#include <stdio.h>
#include <string.h>
#include <strings.h>

#define S_OK 0
#define S_FALSE 1
#define E_POINTER ((int)0x80004003)
#define E_NOTIMPL ((int)0x80004001)
#define HRESULT_ERROR_NO_ASSOCIATION ((int)0x80070483)
#define ASSOCSTR_EXECUTABLE 2
#define ASSOCSTR_FRIENDLYAPPNAME 4

static int table_path(char *path, size_t size)
{
    Dl_info info;
    char self[4096];
    if (!dladdr((void *)table_path, &info) || !info.dli_fname) return 0;
    snprintf(self, sizeof self, "%s", info.dli_fname);
    snprintf(path, size, "%s/../associations.txt", dirname(self));
    return 1;
}

static int has_verb(char *verbs, const char *verb)
{
    if (!verb || !*verb) return 1; /* no verb: the default verb, which every entry has */
    for (char *v = strtok(verbs, ","); v; v = strtok(NULL, ","))
        if (!strcasecmp(v, verb)) return 1;
    return 0;
}

static int lookup(const char *ext, const char *verb, char *name, char *exe, size_t size)
{
    char path[4200], line[2048];
    if (!ext || !table_path(path, sizeof path)) return 0;
    FILE *f = fopen(path, "r");
    if (!f) return 0;
    int found = 0;
    while (!found && fgets(line, sizeof line, f)) {
        line[strcspn(line, "\r\n")] = 0;
        char *e = strtok(line, "\t"), *n = strtok(NULL, "\t"), *x = strtok(NULL, "\t"), *v = strtok(NULL, "\t");
        if (!e || !n || !x || line[0] == '#' || strcasecmp(e, ext)) continue;
        if (!has_verb(v ? v : "", verb)) continue;
        snprintf(name, size, "%s", n);
        snprintf(exe, size, "%s", x);
        found = 1;
    }
    fclose(f);
    return found;
}

int AssocQueryString(int flags, int str, const char *pszAssoc, const char *pszExtra, char *pszOut, uint32_t *pcchOut)
{
    char name[1024], exe[1024];
    (void)flags;
    if (str != ASSOCSTR_EXECUTABLE && str != ASSOCSTR_FRIENDLYAPPNAME) return E_NOTIMPL;
    if (!lookup(pszAssoc, pszExtra, name, exe, sizeof name)) return HRESULT_ERROR_NO_ASSOCIATION;
    const char *value = str == ASSOCSTR_EXECUTABLE ? exe : name;
    uint32_t needed = (uint32_t)strlen(value) + 1;
    if (!pszOut) { *pcchOut = needed; return S_FALSE; }
    if (*pcchOut < needed) { *pcchOut = needed; return E_POINTER; }
    memcpy(pszOut, value, needed);
    *pcchOut = needed;
    return S_OK;
}
