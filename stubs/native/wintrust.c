/* Stand-in for the Windows wintrust.dll (WinVerifyTrust, WinVerifyTrustEx; not the real API).
 * Reads the file named in WINTRUST_DATA's WINTRUST_FILE_INFO and looks at its PE certificate table:
 * no PE image -> TRUST_E_SUBJECT_FORM_UNKNOWN, no certificate table -> TRUST_E_NOSIGNATURE, a table
 * that is not a WIN_CERTIFICATE -> TRUST_E_BAD_DIGEST. There is no Windows trust store here, so a
 * signed file's chain ends in an untrusted root (CERT_E_UNTRUSTEDROOT): it never returns success. */
#include <stdio.h>
#include <stdint.h>
#include <string.h>

#define TRUST_E_SUBJECT_FORM_UNKNOWN 0x800B0003u
#define TRUST_E_NOSIGNATURE 0x800B0100u
#define TRUST_E_BAD_DIGEST 0x80096010u
#define CERT_E_UNTRUSTEDROOT 0x800B0109u
#define FILE_NOT_FOUND 0x80070002u
#define WTD_CHOICE_FILE 1
#define WTD_STATEACTION_CLOSE 2

typedef struct { uint32_t cbStruct; const uint16_t *pcwszFilePath; void *hFile; void *pgKnownSubject; } WINTRUST_FILE_INFO;
typedef struct {
    uint32_t cbStruct; void *pPolicyCallbackData; void *pSIPClientData; uint32_t dwUIChoice;
    uint32_t fdwRevocationChecks; uint32_t dwUnionChoice; WINTRUST_FILE_INFO *pFile; uint32_t dwStateAction;
} WINTRUST_DATA;

/* UTF-16 file path to UTF-8, with '\' as '/'. */
static void to_utf8(const uint16_t *in, char *out, size_t size)
{
    size_t o = 0;
    for (; *in && o + 4 < size; in++) {
        uint32_t c = *in;
        if (c >= 0xD800 && c < 0xDC00 && in[1] >= 0xDC00 && in[1] < 0xE000) c = 0x10000 + ((c - 0xD800) << 10) + (*++in - 0xDC00);
        if (c == '\\') c = '/';
        if (c < 0x80) out[o++] = c;
        else if (c < 0x800) { out[o++] = 0xC0 | c >> 6; out[o++] = 0x80 | (c & 0x3F); }
        else if (c < 0x10000) { out[o++] = 0xE0 | c >> 12; out[o++] = 0x80 | (c >> 6 & 0x3F); out[o++] = 0x80 | (c & 0x3F); }
        else { out[o++] = 0xF0 | c >> 18; out[o++] = 0x80 | (c >> 12 & 0x3F); out[o++] = 0x80 | (c >> 6 & 0x3F); out[o++] = 0x80 | (c & 0x3F); }
    }
    out[o] = 0;
}

static uint32_t read_at(FILE *f, long offset, void *buffer, size_t size)
{
    return fseek(f, offset, SEEK_SET) == 0 && fread(buffer, 1, size, f) == size;
}

static uint32_t verify_file(const char *path)
{
    FILE *f = fopen(path, "rb");
    if (!f) return FILE_NOT_FOUND;
    uint8_t dos[64], pe[24], magic[2], directory[8], certificate[8];
    uint32_t result = TRUST_E_SUBJECT_FORM_UNKNOWN;
    if (read_at(f, 0, dos, sizeof dos) && dos[0] == 'M' && dos[1] == 'Z') {
        uint32_t e_lfanew; memcpy(&e_lfanew, dos + 0x3C, 4);
        if (read_at(f, e_lfanew, pe, sizeof pe) && !memcmp(pe, "PE\0\0", 4) && read_at(f, e_lfanew + 24, magic, 2)) {
            /* The certificate table is data directory 4: at 128 (PE32) or 144 (PE32+) in the optional header. */
            long offset = e_lfanew + 24 + (magic[0] == 0x0B && magic[1] == 0x02 ? 144 : 128);
            uint32_t address, size;
            result = TRUST_E_NOSIGNATURE;
            if (read_at(f, offset, directory, sizeof directory)) {
                memcpy(&address, directory, 4); memcpy(&size, directory + 4, 4);
                if (address && size) {
                    uint32_t length; uint16_t revision, type;
                    result = TRUST_E_BAD_DIGEST;
                    if (read_at(f, address, certificate, sizeof certificate)) {
                        memcpy(&length, certificate, 4); memcpy(&revision, certificate + 4, 2); memcpy(&type, certificate + 6, 2);
                        /* WIN_CERT_REVISION_2_0 with WIN_CERT_TYPE_PKCS_SIGNED_DATA */
                        if (length > 8 && length <= size && revision == 0x0200 && type == 0x0002) result = CERT_E_UNTRUSTEDROOT;
                    }
                }
            }
        }
    }
    fclose(f);
    return result;
}

uint32_t WinVerifyTrust(void *hwnd, const void *action, WINTRUST_DATA *data)
{
    char path[4096];
    if (data->dwStateAction == WTD_STATEACTION_CLOSE) return 0;
    if (data->dwUnionChoice != WTD_CHOICE_FILE || !data->pFile || !data->pFile->pcwszFilePath) return TRUST_E_SUBJECT_FORM_UNKNOWN;
    to_utf8(data->pFile->pcwszFilePath, path, sizeof path);
    return verify_file(path);
}

uint32_t WinVerifyTrustEx(void *hwnd, const void *action, WINTRUST_DATA *data)
{
    return WinVerifyTrust(hwnd, action, data);
}
