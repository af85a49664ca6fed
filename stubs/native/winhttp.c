/* Stand-in for the Windows winhttp.dll call the suite P/Invokes (not the real WinHTTP): the current
   user's proxy settings, read from the environment (http_proxy, no_proxy) instead of Internet Options.
   No auto-config script is named, so the WinHTTP session calls that evaluate one are never reached. */
#include <stdint.h>
#include <stdlib.h>
#include <string.h>

typedef struct {
    int32_t fAutoDetect;
    uint16_t *lpszAutoConfigUrl;
    uint16_t *lpszProxy;
    uint16_t *lpszProxyBypass;
} WINHTTP_CURRENT_USER_IE_PROXY_CONFIG;

/* A UTF-16 copy (freed by the caller with free, as Marshal.FreeHGlobal does on Mono), NULL for none. */
static uint16_t *wide(const char *s)
{
    if (!s || !*s)
        return NULL;
    size_t n = strlen(s);
    uint16_t *w = malloc((n + 1) * sizeof *w);
    for (size_t i = 0; i <= n; i++)
        w[i] = (unsigned char)s[i];
    return w;
}

int WinHttpGetIEProxyConfigForCurrentUser(WINHTTP_CURRENT_USER_IE_PROXY_CONFIG *config)
{
    const char *proxy = getenv("http_proxy");
    char host[1024] = "";
    if (proxy) {
        const char *p = strstr(proxy, "://");
        strncpy(host, p ? p + 3 : proxy, sizeof host - 1);
        size_t n = strlen(host);
        if (n && host[n - 1] == '/')
            host[n - 1] = 0;
    }
    config->fAutoDetect = 0;
    config->lpszAutoConfigUrl = NULL;
    config->lpszProxy = wide(host);
    config->lpszProxyBypass = wide(getenv("no_proxy"));
    return 1;
}
