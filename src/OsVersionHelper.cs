/*
 * Reports the running Windows version in three forms: the OS bitness as 32 or 64, a display
 * string, and a number. For major version 6 both version methods read ProductName under the HKLM
 * CurrentVersion key and treat a value starting with "Windows 10" as Windows 10.
 * getDoubleOsVersion first applies an override from ForceOSVersion under the HKCU GarlanixOptions
 * key, which also skips that ProductName check. getFriendlyOsVersion calls getOSArchitecture for
 * its bitness suffix.
 */
namespace LanbeTro.Helpers
{
    using System;
    using System.Globalization;
    using Microsoft.Win32;

    public static class OsVersionHelper
    {
        public static int getOSArchitecture()
        {
            // PROCESSOR_ARCHITEW6432 is only set for a 32-bit process under WOW64, so reading it
            // first reports the OS architecture, not the process architecture.
            string processorArchitecture = Environment.GetEnvironmentVariable("PROCESSOR_ARCHITEW6432") ?? Environment.GetEnvironmentVariable("PROCESSOR_ARCHITECTURE");
            // Only the first three characters are compared, case-insensitively: "x86" or an unset
            // variable gives 32, while "AMD64" or "ARM64" gives 64.
            return ((!String.IsNullOrEmpty(processorArchitecture) && String.Compare(processorArchitecture, 0, "x86", 0, 3, true) != 0) ? 64 : 32);
        }

        /// <summary>
        /// Returns an empty string when the platform or version has no mapping below, e.g. Win32NT
        /// major 7, or 6.4 without a Windows 10 ProductName.
        /// </summary>
        public static string getFriendlyOsVersion()
        {
            var OS = Environment.OSVersion;
            var ver = OS.Version;
            String osName = "";
            switch (OS.Platform)
            {
                case PlatformID.Win32Windows:

                    {
                        switch (ver.Minor)
                        {
                            case 0:
                                osName = "95";
                                break;
                            case 10:
                                // Build 2222 is what separates 98SE from 98, since both report
                                // minor version 10.
                                if (ver.Build == 2222)
                                    osName = "98SE";
                                else
                                    osName = "98";
                                break;
                            case 90:
                                osName = "Me";
                                break;
                        }
                        break;
                    }
                case PlatformID.Win32NT:
                    {

                        switch (ver.Major)
                        {
                            case 3:
                                osName = "NT 3.51";
                                break;
                            case 4:
                                osName = "NT 4.0";
                                break;
                            case 5:
                                if (ver.Minor == 0)
                                    osName = "2000";
                                else
                                    osName = "XP";
                                break;
                            case 6:
                                {
                                    // Before Vista, could use for comparision with >
                                    // but with Win10 version 6.3 is used so need to 
                                    // fix with strict checks
                                    const string regLocation = @"SOFTWARE\Microsoft\Windows NT\CurrentVersion";
                                    RegistryKey regKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(regLocation);

                                    // Only a ProductName beginning with "Windows 10" counts;
                                    // otherwise minor 0 to 3 map to Vista, 7, 8 and 8.1, and any
                                    // other minor leaves osName empty.
                                    if ((regKey != null) &&
                                        ((string)regKey.GetValue("ProductName")).StartsWith("Windows 10"))
                                    {
                                        // Windows 10
                                        osName = "10";
                                    }
                                    else
                                    {
                                        if (ver.Minor == 0)
                                            osName = "Vista";
                                        else if (ver.Minor == 1)
                                            osName = "7";
                                        else if (ver.Minor == 2)
                                            osName = "8";
                                        else if (ver.Minor == 3)
                                            osName = "8.1";
                                    }
                                    // Runs after both branches; the null check covers OpenSubKey
                                    // returning null when the key is absent.
                                    regKey?.Close();
                                }
                                break;
                            case 10:
                                // Should match Windows 11 which is still 10.0
                                if (ver.Minor == 0)
                                    osName = "10";
                                break;
                        }
                        break;
                    }
            }
            // Prefix and suffixes are added only for a recognised version, e.g. 6.1 with "Service
            // Pack 1" on a 64-bit OS gives "Windows 7 Service Pack 1 64-bit".
            if (osName != "")
            {
                osName = "Windows " + osName;
                if (OS.ServicePack != "")
                {
                    osName += " " + OS.ServicePack;
                }
                osName += " " + getOSArchitecture() + "-bit";
            }

            return osName;
        }

        /// <summary>
        /// Maps the version to a number: 5.0 gives 5, other 5.x give 5.1, 6.0 gives 6, 6.1 gives 7,
        /// 6.2 gives 8, 6.3 gives 8.1 and 10.0 gives 10. Unmatched versions return the raw override
        /// value, or -1 if none was set.
        /// </summary>
        public static double getDoubleOsVersion()
        {
            OperatingSystem OS = Environment.OSVersion;
            Version ver = OS.Version;
            // -1 is the result for any unrecognised version when no override was parsed.
            double forcedVersion = -1;
            bool forceOSVersion = false;

            // first check if the OS version has been forced
            RegistryKey regKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey("Software\\Calbelia\\GarlanixOptions");
            if (regKey != null)
            {
                string forcedVersionText;
                try
                {
                    // GetValue returns null for a missing value, so ToString throws, and the catch
                    // turns that into an empty string, meaning no override.
                    forcedVersionText = regKey.GetValue("ForceOSVersion").ToString().Trim();
                }
                catch (Exception)
                {
                    forcedVersionText = "";
                }
                regKey.Close();

                if (forcedVersionText.Length > 0)
                {
                    // "6.1.7601" splits into three tokens, of which only the first two are used,
                    // giving 6.1. A non-numeric minor token leaves forcedMinor at 0, and a
                    // non-numeric major ignores the override entirely.
                    string[] forcedOSTokens = forcedVersionText.Split('.');

                    int forcedMajor = 0;
                    int forcedMinor = 0;

                    if (forcedOSTokens.Length > 0 && int.TryParse(forcedOSTokens[0], out forcedMajor))
                    {
                        if (forcedOSTokens.Length > 1)
                        {
                            int.TryParse(forcedOSTokens[1], out forcedMinor);
                        }

                        // From here on the forced version replaces the real one for the mapping
                        // below, so a forced "6.1" returns 7.
                        ver = new Version(forcedMajor, forcedMinor);
                        // Holds the raw forced major.minor, e.g. "6.4" gives 6.4, and is returned
                        // only when the mapping below finds no match.
                        forcedVersion = Convert.ToDouble(ver.ToString(), CultureInfo.InvariantCulture);
                        forceOSVersion = true;
                    }
                }
            }

            // now find the OS version
            switch (OS.Platform)
            {
                // Win9x systems get no numeric mapping: only the override, or -1.
                case PlatformID.Win32Windows:
                    return forcedVersion;

                case PlatformID.Win32NT:
                    switch (ver.Major)
                    {
                        case 3:
                            return 3;
                        case 4:
                            return 4;
                        case 5:
                            if (ver.Minor == 0)
                                return 5;
                            else
                                return 5.1;
                        case 6:
                            // Skipping the ProductName check when forced keeps a forced 6.x from
                            // being turned into 10 on a real Windows 10 machine.
                            if (!forceOSVersion)
                            {
                                // Windows 10 should be a separate entity thus this is the just the first
                                // check to see if it is a Windows 10.
                                const string regLocation = @"SOFTWARE\Microsoft\Windows NT\CurrentVersion";
                                using (RegistryKey versionKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(regLocation))
                                {
                                    if ((versionKey != null) &&
                                        ((string)versionKey.GetValue("ProductName")).StartsWith("Windows 10"))
                                    {
                                        // Windows 10
                                        return 10;
                                    }
                                }
                            }

                            if (ver.Minor == 0)
                                return 6;
                            else if (ver.Minor == 1)
                                return 7;
                            else if (ver.Minor == 2)
                                return 8;
                            else if (ver.Minor == 3)
                                return 8.1;
                            // Unmapped 6.x minors fall through to the final return.
                            break;
                        case 10:
                            if (ver.Minor == 0)
                                return 10;
                            break;
                    }
                    break;
            }
            return forcedVersion;
        }
    }
}
