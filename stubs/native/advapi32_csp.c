/* Stand-in for advapi32.dll's CryptoAPI provider calls on the smartcard that winscard.c
   simulates: the card holds one key container, "WinStub-Container", whose key (exchange or
   signature) carries the card certificate (cert.der in the card directory). Containers are named
   as the smartcard CSP names them: \\.\<reader>\<container>. */
#include <errno.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define NTE_BAD_KEYSET 0x80090016u
#define NTE_NO_KEY 0x8009000Du
#define NTE_BAD_TYPE 0x8009000Au
#define SCARD_W_REMOVED_CARD 0x80100069u
#define ERROR_NO_MORE_ITEMS 259
#define ERROR_MORE_DATA 234
#define PP_ENUMCONTAINERS 2
#define CRYPT_FIRST 1
#define KP_CERTIFICATE 26

#define HANDLE_CARD 0xC5A0u
#define HANDLE_CONTAINER 0xC5A1u
#define HANDLE_KEY 0xC5E1u

extern const char *winstub_reader_name;
int winstub_card_present(void);
uint8_t *winstub_card_read(const char *file, uint32_t *len);

static const char *container_name = "WinStub-Container";

static int fail(uint32_t code)
{
    errno = (int)code;
    return 0;
}

int CryptAcquireContextA(uintptr_t *prov, const char *container, const char *provider, uint32_t type, uint32_t flags)
{
    char prefix[256];
    size_t n = (size_t)snprintf(prefix, sizeof prefix, "\\\\.\\%s\\", winstub_reader_name);
    if (!container || strncmp(container, prefix, n) != 0)
        return fail(NTE_BAD_KEYSET);
    if (!winstub_card_present())
        return fail(SCARD_W_REMOVED_CARD);
    if (container[n] == '\0') {
        *prov = HANDLE_CARD;
        return 1;
    }
    if (strcmp(container + n, container_name) != 0)
        return fail(NTE_BAD_KEYSET);
    *prov = HANDLE_CONTAINER;
    return 1;
}

int CryptReleaseContext(uintptr_t prov, uint32_t flags)
{
    return prov == HANDLE_CARD || prov == HANDLE_CONTAINER ? 1 : fail(NTE_BAD_KEYSET);
}

/* PP_ENUMCONTAINERS: CRYPT_FIRST gives the one container, CRYPT_NEXT reports no more. */
int CryptGetProvParam(uintptr_t prov, uint32_t param, uint8_t *data, uint32_t *len, uint32_t flags)
{
    if (param != PP_ENUMCONTAINERS || (prov != HANDLE_CARD && prov != HANDLE_CONTAINER))
        return fail(NTE_BAD_TYPE);
    if (!(flags & CRYPT_FIRST))
        return fail(ERROR_NO_MORE_ITEMS);
    uint32_t need = (uint32_t)strlen(container_name) + 1;
    if (data) {
        if (*len < need) {
            *len = need;
            return fail(ERROR_MORE_DATA);
        }
        memcpy(data, container_name, need);
    }
    *len = need;
    return 1;
}

int CryptGetUserKey(uintptr_t prov, uint32_t key_spec, uintptr_t *key)
{
    if (prov != HANDLE_CONTAINER || (key_spec != 1 && key_spec != 2))
        return fail(NTE_NO_KEY);
    if (!winstub_card_present())
        return fail(SCARD_W_REMOVED_CARD);
    *key = HANDLE_KEY;
    return 1;
}

int CryptDestroyKey(uintptr_t key)
{
    return key == HANDLE_KEY ? 1 : fail(NTE_NO_KEY);
}

/* KP_CERTIFICATE: the card certificate's DER bytes. */
int CryptGetKeyParam(uintptr_t key, uint32_t param, uint8_t *data, uint32_t *len, uint32_t flags)
{
    if (key != HANDLE_KEY || param != KP_CERTIFICATE)
        return fail(NTE_BAD_TYPE);
    uint32_t size;
    uint8_t *cert = winstub_card_read("cert.der", &size);
    if (!cert)
        return fail(SCARD_W_REMOVED_CARD);
    int ok = 1;
    if (data && *len < size)
        ok = fail(ERROR_MORE_DATA);
    else if (data)
        memcpy(data, cert, size);
    *len = size;
    free(cert);
    return ok;
}
