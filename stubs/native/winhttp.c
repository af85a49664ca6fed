/* Stand-in for the Windows winhttp.dll calls the suite P/Invokes (not the real Windows API):
   the current user's proxy settings come from the environment (http_proxy, no_proxy); no auto-config script. */
#include <stdint.h>
#include <stdlib.h>
#include <string.h>

typedef struct { int32_t AutoDetect; uint16_t *AutoConfigUrl, *Proxy, *ProxyBypass; } WINHTTP_CURRENT_USER_IE_PROXY_CONFIG;

/* UTF-16 copy of an environment value, freed by the caller (Marshal.FreeHGlobal). */
static uint16_t *env16(const char *name)
{
    const char *v = getenv(name);
    if (!v || !*v)
        return NULL;
    size_t n = strlen(v);
    uint16_t *w = malloc((n + 1) * sizeof *w);
    for (size_t i = 0; i <= n; i++)
        w[i] = (unsigned char)v[i];
    return w;
}

int WinHttpGetIEProxyConfigForCurrentUser(WINHTTP_CURRENT_USER_IE_PROXY_CONFIG *config)
{
    config->AutoDetect = 0;
    config->AutoConfigUrl = NULL;
    config->Proxy = env16("http_proxy");
    config->ProxyBypass = env16("no_proxy");
    return 1;
}
