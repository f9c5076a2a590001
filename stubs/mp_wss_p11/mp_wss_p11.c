/*
 * Plain stand-in of the native token library mp_wss_p11 (a device's driver), exporting the nine
 * functions that GDatabankingSecurity declares. It keeps whether the API is initialized and slot 0
 * is logged in; it holds no keys.
 *   WSS_SignMessage    answers the message with "<!--WSS-SIGNATURE:" + hex FNV-1a 64 of the
 *                      message + "-->" appended.
 *   WSS_EncryptMessage answers "WSSENC1" 0, the 8-byte FNV-1a 64 of the certificate bytes, then the
 *                      message XORed with a key stream from that value; WSS_DecryptMessage
 *                      recognises the header and turns it back.
 * Output follows the two-call protocol: a null output buffer asks for the length. A nonzero code
 * tells an error; WSS_GetErrorMessage and the last-error property (its length counting the
 * terminator) tell the reason.
 * Built by the project's build: gcc -shared -fPIC -o libmp_wss_p11.so mp_wss_p11.c
 */
#include <stdint.h>
#include <stdio.h>
#include <string.h>

#define WSS_OK 0x000u
#define WSS_ARGUMENTS_BAD 0x007u
#define WSS_ENCRYPTED_DATA_INVALID 0x040u
#define WSS_SLOT_ID_INVALID 0x003u
#define WSS_USER_NOT_LOGGED_IN 0x101u
#define WSS_BUFFER_TOO_SMALL 0x150u
#define WSS_NOT_INITIALIZED 0x190u
#define WSS_PROPERTY_TYPE_LAST_ERROR 2u

static const char SIGNATURE_START[] = "<!--WSS-SIGNATURE:";
static const char SIGNATURE_END[] = "-->";
static const unsigned char ENCRYPTED_HEADER[8] = { 'W', 'S', 'S', 'E', 'N', 'C', '1', 0 };

static int g_initialized = 0;
static int g_loggedIn = 0;
static char g_lastError[256] = "";

static uint32_t Fail(uint32_t code, const char *detail)
{
    snprintf(g_lastError, sizeof g_lastError, "%s", detail);
    return code;
}

static uint64_t Fnv1a(const unsigned char *data, uint32_t length)
{
    uint64_t hash = 14695981039346656037ull;
    for (uint32_t i = 0; i < length; i++) {
        hash ^= data[i];
        hash *= 1099511628211ull;
    }
    return hash;
}

/* The output of the two-call protocol: with a null buffer only the length is answered. */
static uint32_t Answer(uint32_t needed, uint32_t *outputLength, unsigned char *output)
{
    if (outputLength == NULL) return Fail(WSS_ARGUMENTS_BAD, "No output length was given.");
    if (output != NULL && *outputLength < needed) {
        *outputLength = needed;
        return Fail(WSS_BUFFER_TOO_SMALL, "The output buffer is too small.");
    }
    *outputLength = needed;
    return output == NULL ? WSS_OK : (uint32_t)-1;
}

static uint32_t CheckSession(int needsLogin)
{
    if (!g_initialized) return Fail(WSS_NOT_INITIALIZED, "The API is not initialized.");
    if (needsLogin && !g_loggedIn) return Fail(WSS_USER_NOT_LOGGED_IN, "Slot 0 is not logged in.");
    return WSS_OK;
}

static void Crypt(uint64_t key, const unsigned char *input, uint32_t length, unsigned char *output)
{
    for (uint32_t i = 0; i < length; i++) {
        key = key * 6364136223846793005ull + 1442695040888963407ull;
        output[i] = input[i] ^ (unsigned char)(key >> 56);
    }
}

uint32_t WSS_InitializeAPI(void *unused)
{
    (void)unused;
    g_initialized++;
    g_lastError[0] = 0;
    return WSS_OK;
}

void WSS_FinalizeAPI(void)
{
    if (g_initialized > 0 && --g_initialized == 0) g_loggedIn = 0;
}

const char *WSS_GetErrorMessage(uint32_t errorCode)
{
    switch (errorCode) {
    case WSS_ARGUMENTS_BAD: return "Bad arguments.";
    case WSS_SLOT_ID_INVALID: return "Invalid slot.";
    case WSS_ENCRYPTED_DATA_INVALID: return "The data is not an encrypted message.";
    case WSS_USER_NOT_LOGGED_IN: return "The user is not logged in.";
    case WSS_BUFFER_TOO_SMALL: return "Buffer too small.";
    case WSS_NOT_INITIALIZED: return "The library is not initialized.";
    default: return NULL;
    }
}

uint32_t WSS_GetProperty(uint32_t propertyType, uint32_t propertyId, uint32_t *bufferLength, unsigned char *buffer)
{
    (void)propertyId;
    if (propertyType != WSS_PROPERTY_TYPE_LAST_ERROR || bufferLength == NULL) return WSS_ARGUMENTS_BAD;
    uint32_t needed = g_lastError[0] ? (uint32_t)strlen(g_lastError) + 1 : 0;
    if (buffer != NULL) {
        if (*bufferLength < needed) return WSS_BUFFER_TOO_SMALL;
        memcpy(buffer, g_lastError, needed);
    }
    *bufferLength = needed;
    return WSS_OK;
}

uint32_t WSS_Login(uint32_t slot, const char *pin)
{
    (void)pin;
    uint32_t code = CheckSession(0);
    if (code != WSS_OK) return code;
    if (slot != 0) return Fail(WSS_SLOT_ID_INVALID, "Only slot 0 holds a token.");
    g_loggedIn = 1;
    return WSS_OK;
}

uint32_t WSS_Logout(uint32_t slot)
{
    if (slot != 0) return Fail(WSS_SLOT_ID_INVALID, "Only slot 0 holds a token.");
    g_loggedIn = 0;
    return WSS_OK;
}

int WSS_LoginStatus(uint32_t slotId)
{
    return g_initialized && g_loggedIn && slotId == 0;
}

uint32_t WSS_SignMessage(uint32_t certType, uint32_t certId, uint32_t inputMessageLength, const unsigned char *inputMessage,
                         uint32_t *outputMessageLength, unsigned char *outputMessage, uint32_t flags)
{
    (void)certType; (void)certId; (void)flags;
    char signature[64];
    uint32_t code = CheckSession(1);
    if (code != WSS_OK) return code;
    if (inputMessage == NULL && inputMessageLength > 0) return Fail(WSS_ARGUMENTS_BAD, "No message was given.");
    int signatureLength = snprintf(signature, sizeof signature, "%s%016llx%s", SIGNATURE_START,
                                   (unsigned long long)Fnv1a(inputMessage, inputMessageLength), SIGNATURE_END);
    code = Answer(inputMessageLength + (uint32_t)signatureLength, outputMessageLength, outputMessage);
    if (code != (uint32_t)-1) return code;
    memcpy(outputMessage, inputMessage, inputMessageLength);
    memcpy(outputMessage + inputMessageLength, signature, (size_t)signatureLength);
    return WSS_OK;
}

uint32_t WSS_EncryptMessage(uint32_t certificateLength, const unsigned char *certificate, uint32_t inputMessageLength,
                            const unsigned char *inputMessage, uint32_t *encryptedMessageLength, unsigned char *encryptedMessage,
                            uint32_t flags)
{
    (void)flags;
    uint32_t code = CheckSession(1);
    if (code != WSS_OK) return code;
    if (certificate == NULL || certificateLength == 0) return Fail(WSS_ARGUMENTS_BAD, "No certificate was given.");
    if (inputMessage == NULL && inputMessageLength > 0) return Fail(WSS_ARGUMENTS_BAD, "No message was given.");
    code = Answer(16 + inputMessageLength, encryptedMessageLength, encryptedMessage);
    if (code != (uint32_t)-1) return code;
    uint64_t key = Fnv1a(certificate, certificateLength);
    memcpy(encryptedMessage, ENCRYPTED_HEADER, 8);
    for (int i = 0; i < 8; i++) encryptedMessage[8 + i] = (unsigned char)(key >> (8 * i));
    Crypt(key, inputMessage, inputMessageLength, encryptedMessage + 16);
    return WSS_OK;
}

uint32_t WSS_DecryptMessage(uint32_t inputMessageLength, const unsigned char *inputMessage, uint32_t *decryptedMessageLength,
                            unsigned char *decryptedMessage, uint32_t *certificateLength, unsigned char *certificate, uint32_t flags)
{
    (void)certificate; (void)flags;
    uint32_t code = CheckSession(1);
    if (code != WSS_OK) return code;
    if (inputMessage == NULL || inputMessageLength < 16 || memcmp(inputMessage, ENCRYPTED_HEADER, 8) != 0)
        return Fail(WSS_ENCRYPTED_DATA_INVALID, "The message has no WSSENC1 header.");
    if (certificateLength != NULL) *certificateLength = 0;
    code = Answer(inputMessageLength - 16, decryptedMessageLength, decryptedMessage);
    if (code != (uint32_t)-1) return code;
    uint64_t key = 0;
    for (int i = 0; i < 8; i++) key |= (uint64_t)inputMessage[8 + i] << (8 * i);
    Crypt(key, inputMessage + 16, inputMessageLength - 16, decryptedMessage);
    return WSS_OK;
}
