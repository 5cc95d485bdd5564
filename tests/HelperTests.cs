/*
 * Tests NumberHelper, OsVersionHelper, CryptographyHelper and FileHelper through their public
 * results. Some tests change process-wide state: environment variables, a registry value under the
 * current user, the thread cultures, or a Web folder beside the test assembly. Each such test puts
 * that state back or removes it in a finally block.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using LanbeTro.Helpers;
using Microsoft.Win32;
using Xunit;

public class HelperTests
{
    [Fact]
    public void ConvertHexStringToUint_ReadsHexWithOrWithoutPrefix_AndBlankAsZero()
    {
        Assert.Equal(26u, NumberHelper.ConvertHexStringToUint("0x1A"));
        Assert.Equal(26u, NumberHelper.ConvertHexStringToUint("1a"));
        Assert.Equal(uint.MaxValue, NumberHelper.ConvertHexStringToUint("FFFFFFFF"));
        // Null and the text "NULL" both count as blank and read as zero.
        Assert.Equal(0u, NumberHelper.ConvertHexStringToUint(null));
        Assert.Equal(0u, NumberHelper.ConvertHexStringToUint("NULL"));
    }

    [Fact]
    public void GetOSArchitecture_Is32OnlyForX86OrUnset()
    {
        var saved = Environment.GetEnvironmentVariable("PROCESSOR_ARCHITECTURE");
        try
        {
            Environment.SetEnvironmentVariable("PROCESSOR_ARCHITECTURE", "AMD64");
            Assert.Equal(64, OsVersionHelper.getOSArchitecture());
            Environment.SetEnvironmentVariable("PROCESSOR_ARCHITECTURE", "x86");
            Assert.Equal(32, OsVersionHelper.getOSArchitecture());
            // A 32-bit process on 64-bit Windows sees x86 in PROCESSOR_ARCHITECTURE and the real
            // architecture in PROCESSOR_ARCHITEW6432, and the latter is expected to win here.
            Environment.SetEnvironmentVariable("PROCESSOR_ARCHITEW6432", "AMD64");
            Assert.Equal(64, OsVersionHelper.getOSArchitecture());
            Environment.SetEnvironmentVariable("PROCESSOR_ARCHITEW6432", null);
            // With neither variable set, the helper is expected to fall back to 32.
            Environment.SetEnvironmentVariable("PROCESSOR_ARCHITECTURE", null);
            Assert.Equal(32, OsVersionHelper.getOSArchitecture());
        }
        finally
        {
            Environment.SetEnvironmentVariable("PROCESSOR_ARCHITECTURE", saved);
            Environment.SetEnvironmentVariable("PROCESSOR_ARCHITEW6432", null);
        }
    }

    [Fact]
    public void GetDoubleOsVersion_TakesTheForcedVersion()
    {
        using (var key = Registry.CurrentUser.CreateSubKey(@"Software\Calbelia\GarlanixOptions"))
        {
            var saved = key.GetValue("ForceOSVersion");
            try
            {
                // The padded value still reads as 8.1, so the helper must trim the value before
                // parsing it.
                key.SetValue("ForceOSVersion", " 8.1 ");
                Assert.Equal(8.1, OsVersionHelper.getDoubleOsVersion());
            }
            finally
            {
                // Deletes the value when none existed before, so no forced version is left behind.
                if (saved == null) key.DeleteValue("ForceOSVersion"); else key.SetValue("ForceOSVersion", saved);
            }
        }
    }

    [Fact]
    public void EncryptData_IsAStreamCipherOverTheUtf16Text()
    {
        const string first = "plug-in secret", second = "another secret";
        var firstPlain = System.Text.Encoding.Unicode.GetBytes(first);
        var secondPlain = System.Text.Encoding.Unicode.GetBytes(second);

        var firstCipher = Convert.FromBase64String(CryptographyHelper.EncryptData(first));
        var secondCipher = Convert.FromBase64String(CryptographyHelper.EncryptData(second));

        Assert.Equal(firstPlain.Length, firstCipher.Length);
        Assert.NotEqual(firstPlain, firstCipher);
        // Zip pairs the bytes of the two 28-byte plaintexts (14 UTF-16 characters each). Equal
        // XORs mean both calls used the same keystream, since XORing the two ciphertexts cancels
        // the keystream and leaves plaintext XOR plaintext.
        Assert.Equal(firstPlain.Zip(secondPlain, (a, b) => (byte)(a ^ b)), firstCipher.Zip(secondCipher, (a, b) => (byte)(a ^ b)));
    }

    [Fact]
    public void GetPathOfOpenGenericHelpPage_FallsBackFromRegionToCultureToLanguageToEnglish()
    {
        var web = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Web");
        var savedCulture = CultureInfo.CurrentCulture;
        var savedUiCulture = CultureInfo.CurrentUICulture;
        try
        {
            // Region comes from CurrentCulture and language from CurrentUICulture. With no Web
            // folder at all, the lookup yields null.
            CultureInfo.CurrentCulture = new CultureInfo("ja-JP");
            CultureInfo.CurrentUICulture = new CultureInfo("fr-CA");
            Assert.Null(FileHelper.GetPathOfOpenGenericHelpPage("help"));

            // Each folder added outranks the ones before it: en, then the UI language fr, then the
            // UI culture fr-CA, then fr-JP, which is the UI language with the Japanese region.
            foreach (var folder in new[] { "en", "fr", "fr-CA", "fr-JP" })
            {
                Directory.CreateDirectory(Path.Combine(web, folder));
                File.WriteAllText(Path.Combine(web, folder, "help.html"), folder);
                Assert.EndsWith($@"\Web\{folder}\help.html", FileHelper.GetPathOfOpenGenericHelpPage("help"));
            }

            // With region FR there is no fr-FR folder, so the UI culture folder fr-CA is next in
            // line.
            CultureInfo.CurrentCulture = new CultureInfo("fr-FR");
            Assert.EndsWith(@"\Web\fr-CA\help.html", FileHelper.GetPathOfOpenGenericHelpPage("help"));
        }
        finally
        {
            CultureInfo.CurrentCulture = savedCulture;
            CultureInfo.CurrentUICulture = savedUiCulture;
            Directory.Delete(web, true);
        }
    }
}
