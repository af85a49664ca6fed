/* Stand-in for the Windows winhttp.dll (not the real library): the current user's proxy settings,
 * read from the environment (http_proxy, no_proxy). No auto-config script is ever named, so the
 * session and script functions only report failure. */
#include <stdint.h>
#include <stdlib.h>
#include <string.h>

typedef struct {
    int32_t fAutoDetect;
    uint16_t *lpszAutoConfigUrl;
    uint16_t *lpszProxy;
    uint16_t *lpszProxyBypass;
} WINHTTP_CURRENT_USER_IE_PROXY_CONFIG;

/* A UTF-16 copy of an ASCII environment value, freed by the caller with free (Marshal.FreeHGlobal). */
static uint16_t *wide_env(const char *name)
{
    const char *value = getenv(name);
    if (value == NULL || *value == '\0')
        return NULL;
    size_t n = strlen(value);
    uint16_t *wide = malloc((n + 1) * sizeof(uint16_t));
    for (size_t i = 0; i <= n; i++)
        wide[i] = (unsigned char)value[i];
    return wide;
}

int32_t WinHttpGetIEProxyConfigForCurrentUser(WINHTTP_CURRENT_USER_IE_PROXY_CONFIG *config)
{
    config->fAutoDetect = 0;
    config->lpszAutoConfigUrl = NULL;
    config->lpszProxy = wide_env("http_proxy");
    config->lpszProxyBypass = wide_env("no_proxy");
    return 1;
}

void *WinHttpOpen(const uint16_t *agent, uint32_t accessType, const uint16_t *proxy, const uint16_t *bypass, uint32_t flags)
{
    return NULL;
}

int32_t WinHttpCloseHandle(void *handle)
{
    return 1;
}

int32_t WinHttpGetProxyForUrl(void *session, const uint16_t *url, void *options, void *proxyInfo)
{
    return 0;
}
