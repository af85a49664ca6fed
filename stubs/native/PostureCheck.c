/* Stand-in for the product's native posture checker PostureCheck.dll (not the real checker).
 * Check(policy, log) reads the policy JSON
 *   {"policy_id": "...", "conditions": [{"id": "...", "type": "...", ...}, ...]}
 * and evaluates each condition on this machine:
 *   os_name      {"value": "Linux"}                 uname sysname equals value
 *   os_version   {"min": "5.10"}                    uname release is at least min
 *   file_exists  {"path": "/etc/hostname"}          the file is there
 *   registry_value {"hive": "HKCU"|"HKLM", "key": "Software\\A\\B", "value": "Name"}
 *                                                   the value is set in Mono's registry store
 * It logs through the callback and returns {"policy_id", "compliant", "results": [...]} (or
 * {"error": ...} for a policy it cannot read), allocated with malloc for the caller to free. */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <ctype.h>
#include <sys/stat.h>
#include <sys/utsname.h>

typedef void (*log_callback)(int level, const char *message);
enum { LOG_DEBUG, LOG_INFO, LOG_WARNING, LOG_ERROR };

typedef struct node {
    char type;              /* o object, a array, s string, n number, b bool, z null */
    char *key, *str;        /* key inside an object; text of a string, number or bool */
    struct node *child, *next;
} node;

static const char *p;

static void skip(void) { while (*p && isspace((unsigned char)*p)) p++; }

static char *parse_string(void)
{
    char *out = malloc(strlen(p) + 1), *o = out;
    p++;
    while (*p && *p != '"') {
        if (*p == '\\') {
            p++;
            switch (*p) {
            case 'n': *o++ = '\n'; break;
            case 't': *o++ = '\t'; break;
            case 'u': *o++ = '?'; p += 4; break;
            case 0: free(out); return NULL;
            default: *o++ = *p;
            }
            p++;
        } else *o++ = *p++;
    }
    if (*p != '"') { free(out); return NULL; }
    p++;
    *o = 0;
    return out;
}

static void free_node(node *n)
{
    while (n) {
        node *next = n->next;
        free_node(n->child);
        free(n->key); free(n->str); free(n);
        n = next;
    }
}

static node *parse_value(void)
{
    node *n = calloc(1, sizeof *n), **tail = &n->child;
    skip();
    if (*p == '{' || *p == '[') {
        char close = *p == '{' ? '}' : ']';
        n->type = *p == '{' ? 'o' : 'a';
        p++; skip();
        if (*p == close) { p++; return n; }
        for (;;) {
            char *key = NULL;
            skip();
            if (n->type == 'o') {
                if (*p != '"' || !(key = parse_string())) goto fail;
                skip();
                if (*p++ != ':') { free(key); goto fail; }
            }
            node *c = parse_value();
            if (!c) { free(key); goto fail; }
            c->key = key; *tail = c; tail = &c->next;
            skip();
            if (*p == ',') { p++; continue; }
            if (*p == close) { p++; return n; }
            goto fail;
        }
    }
    if (*p == '"') { n->type = 's'; if ((n->str = parse_string())) return n; goto fail; }
    const char *start = p;
    while (*p && (isalnum((unsigned char)*p) || *p == '-' || *p == '+' || *p == '.')) p++;
    if (p == start) goto fail;
    n->str = strndup(start, p - start);
    n->type = isdigit((unsigned char)*start) || *start == '-' ? 'n' : !strcmp(n->str, "null") ? 'z' : 'b';
    if (n->type == 'b' && strcmp(n->str, "true") && strcmp(n->str, "false")) goto fail;
    return n;
fail:
    free_node(n);
    return NULL;
}

static const char *get(node *object, const char *key)
{
    for (node *c = object ? object->child : NULL; c; c = c->next)
        if (c->key && !strcmp(c->key, key)) return c->type == 'o' || c->type == 'a' ? "" : c->str;
    return NULL;
}

static node *get_node(node *object, const char *key)
{
    for (node *c = object ? object->child : NULL; c; c = c->next)
        if (c->key && !strcmp(c->key, key)) return c;
    return NULL;
}

/* Compares dotted version numbers: negative, 0 or positive like strcmp. */
static int version_compare(const char *a, const char *b)
{
    while (*a || *b) {
        long x = strtol(a, (char **)&a, 10), y = strtol(b, (char **)&b, 10);
        if (x != y) return x < y ? -1 : 1;
        while (*a && !isdigit((unsigned char)*a)) a++;
        while (*b && !isdigit((unsigned char)*b)) b++;
    }
    return 0;
}

/* Mono keeps HKCU under ~/.mono/registry/CurrentUser and HKLM under /etc/mono/registry/LocalMachine,
 * one folder per key (lower case) with its values in values.xml. */
static int registry_value_present(const char *hive, const char *key, const char *value)
{
    char path[4096], *o;
    const char *home = getenv("HOME");
    if (hive && !strcmp(hive, "HKLM")) snprintf(path, sizeof path, "/etc/mono/registry/LocalMachine/");
    else snprintf(path, sizeof path, "%s/.mono/registry/CurrentUser/", home ? home : "");
    o = path + strlen(path);
    for (const char *k = key; *k && o < path + sizeof path - 16; k++) *o++ = *k == '\\' ? '/' : tolower((unsigned char)*k);
    strcpy(o, "/values.xml");
    FILE *f = fopen(path, "r");
    if (!f) return 0;
    char line[4096], wanted[512];
    snprintf(wanted, sizeof wanted, "name=\"%s\"", value);
    int found = 0;
    while (!found && fgets(line, sizeof line, f)) found = strstr(line, wanted) != NULL;
    fclose(f);
    return found;
}

static void append(char **out, size_t *len, const char *format, const char *a, const char *b, const char *c, const char *d)
{
    int need = snprintf(NULL, 0, format, a, b, c, d);
    *out = realloc(*out, *len + need + 1);
    snprintf(*out + *len, need + 1, format, a, b, c, d);
    *len += need;
}

/* Writes s as a JSON string body (quotes and backslashes escaped) into a static buffer slot. */
static const char *esc(const char *s, int slot)
{
    static char buffers[3][4096];
    char *o = buffers[slot];
    for (; s && *s && o < buffers[slot] + sizeof buffers[slot] - 3; s++) {
        if (*s == '"' || *s == '\\') *o++ = '\\';
        *o++ = (unsigned char)*s < 0x20 ? ' ' : *s;
    }
    *o = 0;
    return buffers[slot];
}

char *Check(const char *policy, log_callback log)
{
    char message[4200], *out = NULL;
    size_t len = 0;
    p = policy ? policy : "";
    node *root = parse_value();
    skip();
    if (!root || *p || root->type != 'o' || !get_node(root, "conditions") || get_node(root, "conditions")->type != 'a') {
        snprintf(message, sizeof message, "Malformed policy at offset %ld", (long)(p - (policy ? policy : "")));
        if (log) log(LOG_ERROR, message);
        append(&out, &len, "{\"error\":\"malformed policy\",\"detail\":\"%s\"}", esc(message, 0), 0, 0, 0);
        free_node(root);
        return out;
    }

    struct utsname un;
    uname(&un);
    int compliant = 1, count = 0;
    append(&out, &len, "{\"policy_id\":\"%s\",\"results\":[", esc(get(root, "policy_id"), 0), 0, 0, 0);
    for (node *c = get_node(root, "conditions")->child; c; c = c->next) {
        const char *type = get(c, "type"), *id = get(c, "id");
        char actual[4096] = "";
        int passed = 0, known = 1;
        if (type && !strcmp(type, "os_name") && get(c, "value")) {
            snprintf(actual, sizeof actual, "%s", un.sysname);
            passed = strcasecmp(un.sysname, get(c, "value")) == 0;
        } else if (type && !strcmp(type, "os_version") && get(c, "min")) {
            snprintf(actual, sizeof actual, "%s", un.release);
            passed = version_compare(un.release, get(c, "min")) >= 0;
        } else if (type && !strcmp(type, "file_exists") && get(c, "path")) {
            struct stat st;
            passed = stat(get(c, "path"), &st) == 0;
            snprintf(actual, sizeof actual, "%s", passed ? "present" : "absent");
        } else if (type && !strcmp(type, "registry_value") && get(c, "key") && get(c, "value")) {
            passed = registry_value_present(get(c, "hive"), get(c, "key"), get(c, "value"));
            snprintf(actual, sizeof actual, "%s", passed ? "present" : "absent");
        } else {
            known = 0;
            snprintf(actual, sizeof actual, "unsupported condition");
        }
        snprintf(message, sizeof message, "Condition %s (%s): %s", id ? id : "?", type ? type : "?", known ? (passed ? "passed" : "failed") : "unsupported");
        if (log) log(known ? LOG_INFO : LOG_WARNING, message);
        compliant &= passed;
        append(&out, &len, "%s{\"id\":\"%s\",\"type\":\"%s\",", count++ ? "," : "", esc(id, 0), esc(type, 1), 0);
        append(&out, &len, "\"passed\":%s,\"actual\":\"%s\"}", passed ? "true" : "false", esc(actual, 2), 0, 0);
    }
    append(&out, &len, "],\"compliant\":%s}", compliant ? "true" : "false", 0, 0, 0);
    free_node(root);
    return out;
}
