/* Stand-in for winscard.dll: one reader, "WinStub Virtual Reader 0", holding at most one card.
   The card lives in a directory the try or test makes: $WINSTUB_CARD_DIR, else winstub-card in
   the user's config folder ($XDG_CONFIG_HOME, else ~/.config, where Mono keeps %APPDATA%).
   cert.der is the card certificate (DER; no file = no card inserted), atr an optional hex ATR
   (default: a next-generation card's ATR), pin the card's PIN (read by the PIN tool stand-ins).
   advapi32_csp.c serves the card's key container from the same files. */
#include <ctype.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define SCARD_S_SUCCESS 0u
#define SCARD_E_INSUFFICIENT_BUFFER 0x80100008u
#define SCARD_E_UNKNOWN_CARD 0x8010000Du
#define SCARD_E_UNKNOWN_READER 0x80100009u
#define SCARD_STATE_CHANGED 0x2u
#define SCARD_STATE_EMPTY 0x10u
#define SCARD_STATE_PRESENT 0x20u

const char *winstub_reader_name = "WinStub Virtual Reader 0";
const char *winstub_card_name = "WinStub Card";

static const uint8_t default_atr[] = { 0x3B, 0xD5, 0x18, 0xFF, 0x81, 0x91, 0xFE, 0x1F, 0xC3, 0x80, 0x73, 0xC8, 0x21, 0x10, 0x0A };

/* Path of a file in the card directory. */
void winstub_card_path(char *out, size_t size, const char *file)
{
    const char *dir = getenv("WINSTUB_CARD_DIR"), *config = getenv("XDG_CONFIG_HOME");
    if (dir && *dir)
        snprintf(out, size, "%s/%s", dir, file);
    else if (config && *config)
        snprintf(out, size, "%s/winstub-card/%s", config, file);
    else
        snprintf(out, size, "%s/.config/winstub-card/%s", getenv("HOME") ? getenv("HOME") : ".", file);
}

/* Reads a whole card file; the caller frees the result. NULL when it does not exist. */
uint8_t *winstub_card_read(const char *file, uint32_t *len)
{
    char path[4096];
    winstub_card_path(path, sizeof path, file);
    FILE *f = fopen(path, "rb");
    if (!f)
        return NULL;
    fseek(f, 0, SEEK_END);
    long n = ftell(f);
    fseek(f, 0, SEEK_SET);
    uint8_t *data = malloc(n > 0 ? n : 1);
    *len = (uint32_t)fread(data, 1, n > 0 ? n : 0, f);
    fclose(f);
    return data;
}

int winstub_card_present(void)
{
    uint32_t len;
    uint8_t *cert = winstub_card_read("cert.der", &len);
    free(cert);
    return cert != NULL && len > 0;
}

/* The card's ATR: the atr file's hex digits, else the default. Returns its length. */
static uint32_t card_atr(uint8_t atr[36])
{
    uint32_t len, n = 0;
    char *hex = (char *)winstub_card_read("atr", &len);
    if (!hex) {
        memcpy(atr, default_atr, sizeof default_atr);
        return sizeof default_atr;
    }
    for (uint32_t i = 0; i + 1 < len && n < 36; i++) {
        if (!isxdigit((unsigned char)hex[i]))
            continue;
        unsigned v;
        if (sscanf(hex + i, "%2x", &v) == 1)
            atr[n++] = (uint8_t)v;
        i++;
    }
    free(hex);
    return n;
}

typedef struct {
    const char *reader;
    void *user_data;
    uint32_t current_state;
    uint32_t event_state;
    uint32_t atr_len;
    uint8_t atr[36];
} reader_state;

uint32_t SCardEstablishContext(uint32_t scope, void *r1, void *r2, uintptr_t *context)
{
    *context = 0x5C01;
    return SCARD_S_SUCCESS;
}

uint32_t SCardReleaseContext(uintptr_t context)
{
    return SCARD_S_SUCCESS;
}

/* Multi-string of reader names: the one reader, then an extra NUL. */
uint32_t SCardListReadersA(uintptr_t context, const char *groups, char *readers, uint32_t *len)
{
    uint32_t need = (uint32_t)strlen(winstub_reader_name) + 2;
    if (readers) {
        if (*len < need)
            return SCARD_E_INSUFFICIENT_BUFFER;
        memset(readers, 0, need);
        strcpy(readers, winstub_reader_name);
    }
    *len = need;
    return SCARD_S_SUCCESS;
}

uint32_t SCardGetStatusChangeA(uintptr_t context, uint32_t timeout, reader_state *states, uint32_t count)
{
    for (uint32_t i = 0; i < count; i++) {
        if (!states[i].reader || strcmp(states[i].reader, winstub_reader_name) != 0)
            return SCARD_E_UNKNOWN_READER;
        uint32_t state = SCARD_STATE_EMPTY;
        states[i].atr_len = 0;
        if (winstub_card_present()) {
            state = SCARD_STATE_PRESENT;
            states[i].atr_len = card_atr(states[i].atr);
        }
        states[i].event_state = state | (state != (states[i].current_state & 0xFFFFu) ? SCARD_STATE_CHANGED : 0);
    }
    return SCARD_S_SUCCESS;
}

/* The card names matching an ATR: the inserted card's name when the ATR is its ATR. */
uint32_t SCardListCardsA(uintptr_t context, const uint8_t *atr, const void *interfaces, uint32_t interface_count, char *cards, uint32_t *len)
{
    uint8_t own[36];
    uint32_t own_len = card_atr(own);
    int match = atr && winstub_card_present() && memcmp(atr, own, own_len) == 0;
    uint32_t need = match ? (uint32_t)strlen(winstub_card_name) + 2 : 2;
    if (cards) {
        if (*len < need)
            return SCARD_E_INSUFFICIENT_BUFFER;
        memset(cards, 0, need);
        if (match)
            strcpy(cards, winstub_card_name);
    }
    *len = need;
    return SCARD_S_SUCCESS;
}

uint32_t SCardGetCardTypeProviderNameA(uintptr_t context, const char *card, uint32_t provider_id, char *provider, uint32_t *len)
{
    const char *csp = "Microsoft Base Smart Card Crypto Provider";
    if (!card || strcmp(card, winstub_card_name) != 0 || provider_id != 2 /* SCARD_PROVIDER_CSP */)
        return SCARD_E_UNKNOWN_CARD;
    uint32_t need = (uint32_t)strlen(csp) + 1;
    if (provider) {
        if (*len < need)
            return SCARD_E_INSUFFICIENT_BUFFER;
        strcpy(provider, csp);
    }
    *len = need;
    return SCARD_S_SUCCESS;
}
