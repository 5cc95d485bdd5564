/*
 * Declares the CryptoAPI entry points in advapi32.dll and the two algorithm ids passed as their
 * algid arguments. Each function works on a handle that an earlier call returns: first a provider
 * context, then a hash fed with data, then a key derived from that hash, which CryptEncrypt uses.
 * The key, the hash and the context are each released by their own Destroy or Release call.
 */
namespace LanbeTro.Helpers
{
    using System;
    using System.Runtime.InteropServices;

    public enum CryptoAlgorithms : uint
    {
        CALG_MD5 = 0x00008003,
        CALG_RC4 = 0x00006801
    }

    /// <summary>
    /// The Windows CryptoAPI functions of advapi32.dll that CryptographyHelper calls.
    /// </summary>
    public static class Crypt32
    {
        [DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern bool CryptAcquireContext(ref IntPtr phProv, string pszContainer, string pszProvider, uint dwProvType, uint dwFlags);

        [DllImport("advapi32.dll", SetLastError = true)]
        public static extern bool CryptCreateHash(IntPtr hProv, uint algid, IntPtr hKey, uint dwFlags, ref IntPtr phHash);

        [DllImport("advapi32.dll", SetLastError = true)]
        public static extern bool CryptHashData(IntPtr hHash, byte[] pbData, uint dwDataLen, uint dwFlags);

        [DllImport("advapi32.dll", SetLastError = true)]
        public static extern bool CryptDeriveKey(IntPtr hProv, uint algid, IntPtr hBaseData, uint dwFlags, ref IntPtr phKey);

        /// <summary>
        /// pdwDataLen goes in as the plaintext length and comes back as the output length. dwBufLen
        /// is the capacity of the pbData array.
        /// </summary>
        [DllImport("advapi32.dll", SetLastError = true)]
        public static extern bool CryptEncrypt(IntPtr hKey, IntPtr hHash, int final, uint dwFlags, byte[] pbData, ref uint pdwDataLen, uint dwBufLen);

        [DllImport("advapi32.dll", SetLastError = true)]
        public static extern bool CryptDestroyKey(IntPtr hKey);

        [DllImport("advapi32.dll", SetLastError = true)]
        public static extern bool CryptDestroyHash(IntPtr hHash);

        [DllImport("advapi32.dll", SetLastError = true)]
        public static extern bool CryptReleaseContext(IntPtr hProv, uint dwFlags);
    }
}
