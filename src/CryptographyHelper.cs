/*
 * Encrypts a string with an RC4 key derived from the MD5 hash of a fixed salt through the Windows
 * CryptoAPI, returning the result as Base64. Setup runs in a fixed order (acquire context, create
 * hash, hash the salt, derive key), and each failing step logs, releases only the handles acquired
 * so far in reverse order, and returns an empty string.
 */
namespace LanbeTro.Helpers
{
    using System;
    using System.Text;

    public class CryptographyHelper
    {
        public static string EncryptData(string textData)
        {
            char[] salt = new char[]
                 { 
                    'S', 'A', 'L', 'T', '_', 'P', 'L', 'A', 'C', 'E', 'H', 'O', 'L', 'D', 'E', 'R' 
                };

            IntPtr cryptProvider = IntPtr.Zero;

            // Provider type 1 is PROV_RSA_FULL, and the null container name selects the default
            // key container.
            if (!Crypt32.CryptAcquireContext(ref cryptProvider, null, "Microsoft Base Cryptographic Provider v1.0", 1, 0))
            {
                GarlanixTracer.TraceError($@"Error while executing CryptAcquireContext in CryptographyHelper.EncryptData()");
                return string.Empty;
            }

            // create salt
            IntPtr hashObject = IntPtr.Zero;
            // The MD5 hash object holds the key material: whatever is hashed into it before
            // CryptDeriveKey determines the RC4 key.
            if (!Crypt32.CryptCreateHash(cryptProvider, (uint)CryptoAlgorithms.CALG_MD5, IntPtr.Zero, 0, ref hashObject))
            {
                GarlanixTracer.TraceError($@"Error while executing CryptCreateHash in CryptographyHelper.EncryptData()");
                Crypt32.CryptReleaseContext(cryptProvider, 0);
                return string.Empty;
            }

            var saltBytes = Encoding.UTF8.GetBytes(salt);
            var saltSize = (uint)Encoding.UTF8.GetByteCount(salt);

            if (!Crypt32.CryptHashData(hashObject, saltBytes, saltSize, 0))
            {
                GarlanixTracer.TraceError($@"Error while executing CryptHashData in CryptographyHelper.EncryptData()");
                Crypt32.CryptDestroyHash(hashObject);
                Crypt32.CryptReleaseContext(cryptProvider, 0);
                return string.Empty;
            }

            IntPtr cryptKey = IntPtr.Zero;
            if (!Crypt32.CryptDeriveKey(cryptProvider, (uint)CryptoAlgorithms.CALG_RC4, hashObject, 0, ref cryptKey))
            {
                GarlanixTracer.TraceError($@"Error while executing CryptDeriveKey in CryptographyHelper.EncryptData()");
                Crypt32.CryptDestroyHash(hashObject);
                Crypt32.CryptReleaseContext(cryptProvider, 0);
                return string.Empty;
            }

            // Bytes are the raw UTF-16 code units of the string, two per char, so "ab" becomes 4
            // bytes and an empty string gives an empty array.
            byte[] textBytes = new byte[textData.Length * sizeof(Char)];

            System.Buffer.BlockCopy(textData.ToCharArray(), 0, textBytes, 0, textBytes.Length);

            uint dataLen = (uint)textBytes.Length;

            // With a null buffer this call only writes the required output size into dataLen,
            // which the next call passes as the buffer size.
            Crypt32.CryptEncrypt(cryptKey, IntPtr.Zero, 1, 0, null, ref dataLen, 0);

            uint length = (uint)textBytes.Length;
            // Encrypts textBytes in place, with final set to 1, so textBytes holds the ciphertext
            // that is Base64-encoded below.
            Crypt32.CryptEncrypt(cryptKey, IntPtr.Zero, 1, 0, textBytes, ref length, dataLen);
            Crypt32.CryptDestroyKey(cryptKey);
            Crypt32.CryptDestroyHash(hashObject);
            Crypt32.CryptReleaseContext(cryptProvider, 0);

            return Convert.ToBase64String(textBytes);
        }
    }
}
