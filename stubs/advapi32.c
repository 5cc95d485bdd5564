/*
 * Stand-in for the Windows CryptoAPI of advapi32.dll, which this machine lacks: only the functions
 * that LanbeTro.Helpers.Crypt32 declares and CryptographyHelper.EncryptData calls. MD5 and RC4 come
 * from OpenSSL's libcrypto. Built as libadvapi32.so, which Mono loads for imports of advapi32.dll.
 */
#define OPENSSL_SUPPRESS_DEPRECATED
#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#include <openssl/md5.h>
#include <openssl/rc4.h>

typedef int BOOL;
typedef uint32_t DWORD;
typedef uint16_t WCHAR;

#define CALG_MD5 0x8003
#define CALG_RC4 0x6801

/* A derived RC4 key is 40 bits of the hash followed by 11 bytes of zero salt, as in the Base
   Cryptographic Provider's default. */
#define KEY_BYTES 5
#define SALTED_KEY_BYTES 16

struct hash { MD5_CTX context; };
struct key { unsigned char bytes[SALTED_KEY_BYTES]; RC4_KEY state; };

BOOL CryptAcquireContextW(void **provider, const WCHAR *container, const WCHAR *providerName, DWORD providerType, DWORD flags)
{
    static int theProvider;
    *provider = &theProvider;
    return 1;
}

BOOL CryptCreateHash(void *provider, DWORD algid, void *key, DWORD flags, struct hash **hash)
{
    if (algid != CALG_MD5 || !(*hash = malloc(sizeof **hash)))
        return 0;
    return MD5_Init(&(*hash)->context);
}

BOOL CryptHashData(struct hash *hash, const unsigned char *data, DWORD length, DWORD flags)
{
    return MD5_Update(&hash->context, data, length);
}

BOOL CryptDeriveKey(void *provider, DWORD algid, struct hash *baseData, DWORD flags, struct key **key)
{
    unsigned char digest[MD5_DIGEST_LENGTH];
    MD5_CTX context = baseData->context;

    if (algid != CALG_RC4 || !(*key = calloc(1, sizeof **key)) || !MD5_Final(digest, &context))
        return 0;
    memcpy((*key)->bytes, digest, KEY_BYTES);
    RC4_set_key(&(*key)->state, SALTED_KEY_BYTES, (*key)->bytes);
    return 1;
}

/* With no data, reports the length the data needs: a stream cipher keeps it. With data, encrypts
   it in place; the final block starts the key stream over for the next message. */
BOOL CryptEncrypt(struct key *key, void *hash, BOOL final, DWORD flags, unsigned char *data, DWORD *length, DWORD bufferLength)
{
    if (data) {
        RC4(&key->state, *length, data, data);
        if (final)
            RC4_set_key(&key->state, SALTED_KEY_BYTES, key->bytes);
    }
    return 1;
}

BOOL CryptDestroyKey(struct key *key)
{
    free(key);
    return 1;
}

BOOL CryptDestroyHash(struct hash *hash)
{
    free(hash);
    return 1;
}

BOOL CryptReleaseContext(void *provider, DWORD flags)
{
    return 1;
}
