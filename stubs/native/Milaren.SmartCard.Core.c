/* Stand-in for the Milaren.SmartCard.Core.dll device library (not the real smart card middleware):
 * a software smart card. Its identities are certificate and key files in one folder, NAME.crt and
 * NAME.key (PEM), the folder named by MILAREN_SMARTCARD_DIR or else smartcard/ beside this library's
 * bin/ folder (stubs/native/smartcard). An identity's id is its certificate's SHA-1 thumbprint (hex),
 * its value the certificate (base64 DER). Hashes and signatures are base64; signing uses OpenSSL.
 * Strings are UTF-16 (LPWStr); results the caller frees are allocated with malloc. */
/* link: -lcrypto -ldl */
#define _GNU_SOURCE
#include <dirent.h>
#include <dlfcn.h>
#include <libgen.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <openssl/evp.h>
#include <openssl/pem.h>
#include <openssl/x509.h>

enum { Success, UnknownError, UserCanceled, MemoryAllocationError, IdentityNotFound, KeyNotFound,
       AlgorithmNotSupported, InvalidHash, ParsingError, UnknownCommand, InvalidParameter };
enum { LogDebug = 0, LogInfo = 2, LogWarning = 3, LogError = 4 };
enum { AvailableReaders = 0, UnexpectedException = 1 };

typedef struct { uint16_t *Key, *Value; } NativeIdentity;
typedef struct { uint16_t *HashAlgorithm, *EncryptionAlgorithm, *OID; } NativeAlgorithm;
typedef struct { uint32_t EventType; uint16_t *Result, *ResultDetails; } NativeMetric;
typedef void (*LogCallback)(const uint16_t *message, int level);
typedef void (*MetricCallback)(NativeMetric metric);

static LogCallback log_cb;
static MetricCallback metric_cb;

static uint16_t *wide(const char *s)
{
    size_t n = strlen(s);
    uint16_t *r = malloc((n + 1) * 2);
    for (size_t i = 0; r && i <= n; i++) r[i] = (unsigned char)s[i];
    return r;
}

static void narrow(const uint16_t *s, char *out, size_t size)
{
    size_t i = 0;
    for (; s && s[i] && i + 1 < size; i++) out[i] = (char)s[i];
    out[i] = 0;
}

static void say(int level, const char *fmt, const char *arg)
{
    char msg[4600];
    snprintf(msg, sizeof msg, fmt, arg);
    if (log_cb) { uint16_t *w = wide(msg); log_cb(w, level); free(w); }
}

static void metric(int type, const char *result, const char *details)
{
    if (!metric_cb) return;
    NativeMetric m = { (uint32_t)type, wide(result), wide(details) };
    metric_cb(m);
    free(m.Result);
    free(m.ResultDetails);
}

static void card_dir(char *path, size_t size)
{
    Dl_info info;
    char self[4096];
    const char *env = getenv("MILAREN_SMARTCARD_DIR");
    if (env && *env) { snprintf(path, size, "%s", env); return; }
    if (dladdr((void *)card_dir, &info) && info.dli_fname) {
        snprintf(self, sizeof self, "%s", info.dli_fname);
        snprintf(path, size, "%s/../smartcard", dirname(self));
    } else snprintf(path, size, "smartcard");
}

/* One identity of the card: certificate, its thumbprint and base64 DER, and the key file path. */
typedef struct { X509 *cert; char id[41]; char *b64; char key[4400]; } Card;

static char *base64(const unsigned char *data, int len)
{
    char *out = malloc(4 * ((len + 2) / 3) + 1);
    if (out) EVP_EncodeBlock((unsigned char *)out, data, len);
    return out;
}

static int read_cards(Card **cards)
{
    char dir[4096], path[4400];
    struct dirent *e;
    int n = 0;
    card_dir(dir, sizeof dir);
    *cards = NULL;
    DIR *d = opendir(dir);
    if (!d) { say(LogWarning, "No smart card folder at %s", dir); return 0; }
    while ((e = readdir(d))) {
        size_t len = strlen(e->d_name);
        if (len < 5 || strcmp(e->d_name + len - 4, ".crt")) continue;
        snprintf(path, sizeof path, "%s/%s", dir, e->d_name);
        FILE *f = fopen(path, "r");
        X509 *cert = f ? PEM_read_X509(f, NULL, NULL, NULL) : NULL;
        if (f) fclose(f);
        if (!cert) { say(LogWarning, "Not a certificate: %s", path); continue; }
        Card *grown = realloc(*cards, sizeof(Card) * (n + 1));
        if (!grown) { X509_free(cert); break; }
        *cards = grown;
        Card *c = &(*cards)[n++];
        unsigned char md[20], *der = NULL;
        unsigned int mdlen = 0;
        X509_digest(cert, EVP_sha1(), md, &mdlen);
        for (unsigned int i = 0; i < mdlen; i++) sprintf(c->id + 2 * i, "%02X", md[i]);
        int derlen = i2d_X509(cert, &der);
        c->b64 = base64(der, derlen);
        OPENSSL_free(der);
        c->cert = cert;
        snprintf(c->key, sizeof c->key, "%s", path);
        strcpy(c->key + strlen(c->key) - 4, ".key");
    }
    closedir(d);
    return n;
}

static void free_cards(Card *cards, int n)
{
    for (int i = 0; i < n; i++) { X509_free(cards[i].cert); free(cards[i].b64); }
    free(cards);
}

int RegisterLogCallback(LogCallback cb) { log_cb = cb; return Success; }

int RegisterMetricCallback(MetricCallback cb) { metric_cb = cb; return Success; }

int ListIdentities(int *size, NativeIdentity **identities)
{
    Card *cards;
    char details[64];
    int n = read_cards(&cards);
    snprintf(details, sizeof details, "%d identities", n);
    metric(AvailableReaders, n ? "Success" : "Failure", details);
    *size = n;
    *identities = malloc(sizeof(NativeIdentity) * (n ? n : 1));
    if (!*identities) { free_cards(cards, n); return MemoryAllocationError; }
    for (int i = 0; i < n; i++) {
        (*identities)[i].Key = wide(cards[i].id);
        (*identities)[i].Value = wide(cards[i].b64);
    }
    free_cards(cards, n);
    say(LogInfo, "Listed %s", details);
    return Success;
}

/* hash name, its digest, length, and the signature algorithm OIDs for RSA and ECDSA keys */
static const struct { const char *name; const EVP_MD *(*md)(void); int len; const char *rsa, *ec; } hashes[] = {
    { "SHA1", EVP_sha1, 20, "1.2.840.113549.1.1.5", "1.2.840.10045.4.1" },
    { "SHA256", EVP_sha256, 32, "1.2.840.113549.1.1.11", "1.2.840.10045.4.3.2" },
    { "SHA384", EVP_sha384, 48, "1.2.840.113549.1.1.12", "1.2.840.10045.4.3.3" },
    { "SHA512", EVP_sha512, 64, "1.2.840.113549.1.1.13", "1.2.840.10045.4.3.4" },
};
#define HASHES (int)(sizeof hashes / sizeof hashes[0])

int SupportedAlgorithms(int *size, NativeAlgorithm **algorithms)
{
    Card *cards;
    int n = read_cards(&cards), rsa = 0, ec = 0, count = 0;
    for (int i = 0; i < n; i++) {
        int type = EVP_PKEY_base_id(X509_get0_pubkey(cards[i].cert));
        rsa |= type == EVP_PKEY_RSA;
        ec |= type == EVP_PKEY_EC;
    }
    free_cards(cards, n);
    *algorithms = malloc(sizeof(NativeAlgorithm) * 2 * HASHES);
    if (!*algorithms) return MemoryAllocationError;
    for (int k = 0; k < 2; k++) {
        if (!(k ? ec : rsa)) continue;
        for (int h = 0; h < HASHES; h++, count++) {
            (*algorithms)[count].HashAlgorithm = wide(hashes[h].name);
            (*algorithms)[count].EncryptionAlgorithm = wide(k ? "ECDSA" : "RSA");
            (*algorithms)[count].OID = wide(k ? hashes[h].ec : hashes[h].rsa);
        }
    }
    *size = count;
    say(LogInfo, "Card keys support %s", rsa && ec ? "RSA and ECDSA" : rsa ? "RSA" : ec ? "ECDSA" : "nothing");
    return Success;
}

int SignHash(const uint16_t *identityID, const uint16_t *hash, const uint16_t *hashAlgorithm, uint16_t **signedHash)
{
    char id[128], b64[1024], alg[32];
    unsigned char digest[1024], sig[1024];
    size_t siglen = sizeof sig;
    Card *cards;
    int result = IdentityNotFound, h;
    narrow(identityID, id, sizeof id);
    narrow(hash, b64, sizeof b64);
    narrow(hashAlgorithm, alg, sizeof alg);
    *signedHash = NULL;
    for (h = 0; h < HASHES && strcasecmp(hashes[h].name, alg); h++) ;
    if (h == HASHES) { say(LogError, "Hash algorithm not supported: %s", alg); return AlgorithmNotSupported; }
    size_t b64len = strlen(b64);
    int len = EVP_DecodeBlock(digest, (unsigned char *)b64, (int)b64len);
    if (len >= 0 && b64len > 1 && b64[b64len - 1] == '=') len -= b64[b64len - 2] == '=' ? 2 : 1;
    if (len != hashes[h].len) { say(LogError, "Not a %s hash", alg); return InvalidHash; }
    int n = read_cards(&cards);
    for (int i = 0; i < n; i++) {
        if (strcasecmp(cards[i].id, id)) continue;
        FILE *f = fopen(cards[i].key, "r");
        EVP_PKEY *key = f ? PEM_read_PrivateKey(f, NULL, NULL, NULL) : NULL;
        if (f) fclose(f);
        if (!key) { result = KeyNotFound; break; }
        EVP_PKEY_CTX *ctx = EVP_PKEY_CTX_new(key, NULL);
        int ok = ctx && EVP_PKEY_sign_init(ctx) > 0
            && (EVP_PKEY_base_id(key) != EVP_PKEY_RSA || EVP_PKEY_CTX_set_rsa_padding(ctx, RSA_PKCS1_PADDING) > 0)
            && EVP_PKEY_CTX_set_signature_md(ctx, hashes[h].md()) > 0
            && EVP_PKEY_sign(ctx, sig, &siglen, digest, (size_t)len) > 0;
        EVP_PKEY_CTX_free(ctx);
        EVP_PKEY_free(key);
        if (!ok) { metric(UnexpectedException, "Failure", "OpenSSL could not sign the hash"); result = UnknownError; break; }
        char *out = base64(sig, (int)siglen);
        *signedHash = out ? wide(out) : NULL;
        free(out);
        result = *signedHash ? Success : MemoryAllocationError;
        break;
    }
    free_cards(cards, n);
    say(result == Success ? LogInfo : LogError, result == Success ? "Signed with identity %s" : "Could not sign with identity %s", id);
    return result;
}
