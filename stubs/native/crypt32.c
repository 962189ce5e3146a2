/* Stand-in for crypt32.dll: CryptMemAlloc/Free, certificate contexts (laid out as CERT_CONTEXT,
   which Mono's X509Certificate(IntPtr) reads) and DPAPI. CryptProtectData really protects: the
   data is encrypted and authenticated with SipHash-2-4 (keystream and tag) under a per-user key,
   winstub-dpapi/user.key in the user's config folder ($XDG_CONFIG_HOME, else ~/.config; 16 random
   bytes, made on first use, mode 0600), mixed with a random salt and the caller's entropy;
   CryptUnprotectData restores it only with the same key and entropy.
   Blob: "WSDP" | flags | salt[16] | ciphertext | tag[8]. */
#include <errno.h>
#include <fcntl.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#include <unistd.h>

#define ERROR_INVALID_DATA 13
#define ERROR_ACCESS_DENIED 5
#define CRYPT_E_ASN1_BADTAG 0x8009310Bu

typedef struct {
    uint32_t size;
    uint8_t *data;
} data_blob;

typedef struct {
    uint32_t encoding;
    uint8_t *encoded;
    uint32_t encoded_len;
    void *info;
    void *store;
} cert_context;

void *CryptMemAlloc(uint32_t size) { return malloc(size ? size : 1); }
void CryptMemFree(void *p) { free(p); }

void *CertCreateCertificateContext(uint32_t encoding, const uint8_t *encoded, uint32_t len)
{
    if (!encoded || len < 2 || encoded[0] != 0x30) { /* a DER certificate is a SEQUENCE */
        errno = (int)CRYPT_E_ASN1_BADTAG;
        return NULL;
    }
    cert_context *ctx = calloc(1, sizeof *ctx);
    ctx->encoding = encoding;
    ctx->encoded = malloc(len);
    memcpy(ctx->encoded, encoded, len);
    ctx->encoded_len = len;
    return ctx;
}

int CertFreeCertificateContext(void *p)
{
    cert_context *ctx = p;
    if (ctx) {
        free(ctx->encoded);
        free(ctx);
    }
    return 1;
}

/* SipHash-2-4 */
#define ROTL(x, b) (uint64_t)(((x) << (b)) | ((x) >> (64 - (b))))
#define SIPROUND do { v0 += v1; v1 = ROTL(v1, 13); v1 ^= v0; v0 = ROTL(v0, 32); \
    v2 += v3; v3 = ROTL(v3, 16); v3 ^= v2; v0 += v3; v3 = ROTL(v3, 21); v3 ^= v0; \
    v2 += v1; v1 = ROTL(v1, 17); v1 ^= v2; v2 = ROTL(v2, 32); } while (0)

static uint64_t load64(const uint8_t *p)
{
    uint64_t v = 0;
    for (int i = 7; i >= 0; i--)
        v = (v << 8) | p[i];
    return v;
}

static uint64_t siphash(const uint8_t key[16], const uint8_t *in, size_t len)
{
    uint64_t k0 = load64(key), k1 = load64(key + 8);
    uint64_t v0 = k0 ^ 0x736f6d6570736575ULL, v1 = k1 ^ 0x646f72616e646f6dULL;
    uint64_t v2 = k0 ^ 0x6c7967656e657261ULL, v3 = k1 ^ 0x7465646279746573ULL;
    size_t end = len - len % 8;
    for (size_t i = 0; i < end; i += 8) {
        uint64_t m = load64(in + i);
        v3 ^= m; SIPROUND; SIPROUND; v0 ^= m;
    }
    uint64_t b = (uint64_t)len << 56;
    for (size_t i = 0; i < len % 8; i++)
        b |= (uint64_t)in[end + i] << (8 * i);
    v3 ^= b; SIPROUND; SIPROUND; v0 ^= b;
    v2 ^= 0xff;
    SIPROUND; SIPROUND; SIPROUND; SIPROUND;
    return v0 ^ v1 ^ v2 ^ v3;
}

/* The user's key, made on first use. */
static int user_key(uint8_t key[16])
{
    char config[4096], dir[4200], path[4300];
    if (getenv("XDG_CONFIG_HOME") && *getenv("XDG_CONFIG_HOME"))
        snprintf(config, sizeof config, "%s", getenv("XDG_CONFIG_HOME"));
    else
        snprintf(config, sizeof config, "%s/.config", getenv("HOME") ? getenv("HOME") : ".");
    snprintf(dir, sizeof dir, "%s/winstub-dpapi", config);
    snprintf(path, sizeof path, "%s/user.key", dir);
    int fd = open(path, O_RDONLY);
    if (fd < 0) {
        mkdir(config, 0700);
        mkdir(dir, 0700);
        int rnd = open("/dev/urandom", O_RDONLY);
        if (rnd < 0 || read(rnd, key, 16) != 16)
            return 0;
        close(rnd);
        fd = open(path, O_WRONLY | O_CREAT | O_EXCL, 0600);
        if (fd >= 0) {
            int ok = write(fd, key, 16) == 16;
            close(fd);
            return ok;
        }
        fd = open(path, O_RDONLY); /* made meanwhile by another process */
        if (fd < 0)
            return 0;
    }
    int ok = read(fd, key, 16) == 16;
    close(fd);
    return ok;
}

/* Per-blob key: SipHash of salt and entropy under the user's key, expanded to 16 bytes. */
static void blob_key(const uint8_t user[16], const uint8_t salt[16], const data_blob *entropy, uint8_t out[16])
{
    size_t elen = entropy && entropy->data ? entropy->size : 0;
    uint8_t *buf = malloc(17 + 16 + elen);
    memcpy(buf + 1, salt, 16);
    if (elen)
        memcpy(buf + 17, entropy->data, elen);
    for (int half = 0; half < 2; half++) {
        buf[0] = (uint8_t)half;
        uint64_t h = siphash(user, buf, 17 + elen);
        memcpy(out + 8 * half, &h, 8);
    }
    free(buf);
}

static void keystream_xor(const uint8_t key[16], uint8_t *data, uint32_t len)
{
    for (uint32_t i = 0; i < len; i += 8) {
        uint8_t counter[8];
        uint64_t block = i / 8;
        memcpy(counter, &block, 8);
        uint64_t ks = siphash(key, counter, 8);
        for (uint32_t j = 0; j < 8 && i + j < len; j++)
            data[i + j] ^= (uint8_t)(ks >> (8 * j));
    }
}

static uint64_t tag_of(const uint8_t key[16], const uint8_t *blob, uint32_t len)
{
    uint8_t tag_key[16];
    for (int i = 0; i < 16; i++)
        tag_key[i] = key[i] ^ 0x5c;
    return siphash(tag_key, blob, len);
}

int CryptProtectData(data_blob *in, const void *description, data_blob *entropy, void *reserved,
                     void *prompt, uint32_t flags, data_blob *out)
{
    uint8_t user[16], key[16];
    if (!in || !out || !user_key(user)) {
        errno = ERROR_ACCESS_DENIED;
        return 0;
    }
    uint32_t len = 4 + 4 + 16 + in->size + 8;
    uint8_t *blob = malloc(len);
    memcpy(blob, "WSDP", 4);
    memcpy(blob + 4, &flags, 4);
    int rnd = open("/dev/urandom", O_RDONLY);
    if (rnd < 0 || read(rnd, blob + 8, 16) != 16) {
        free(blob);
        errno = ERROR_ACCESS_DENIED;
        return 0;
    }
    close(rnd);
    blob_key(user, blob + 8, entropy, key);
    if (in->size)
        memcpy(blob + 24, in->data, in->size);
    keystream_xor(key, blob + 24, in->size);
    uint64_t tag = tag_of(key, blob, len - 8);
    memcpy(blob + len - 8, &tag, 8);
    out->data = blob;
    out->size = len;
    return 1;
}

int CryptUnprotectData(data_blob *in, void *description, data_blob *entropy, void *reserved,
                       void *prompt, uint32_t flags, data_blob *out)
{
    uint8_t user[16], key[16];
    if (!in || !out || !in->data || in->size < 32 || memcmp(in->data, "WSDP", 4) != 0) {
        errno = ERROR_INVALID_DATA;
        return 0;
    }
    if (!user_key(user)) {
        errno = ERROR_ACCESS_DENIED;
        return 0;
    }
    blob_key(user, in->data + 8, entropy, key);
    uint64_t tag = tag_of(key, in->data, in->size - 8);
    if (memcmp(&tag, in->data + in->size - 8, 8) != 0) { /* other user, other entropy or altered */
        errno = ERROR_INVALID_DATA;
        return 0;
    }
    uint32_t len = in->size - 32;
    out->data = malloc(len ? len : 1);
    memcpy(out->data, in->data + 24, len);
    keystream_xor(key, out->data, len);
    out->size = len;
    return 1;
}
