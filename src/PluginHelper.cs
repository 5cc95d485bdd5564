/*
 * Locates the installed host applications that plugins attach to, and answers questions about
 * plugins by GUID. GetApplicationExePath first tries a per-executable cache in DirectoryHelper,
 * then the App Paths registry key, the Windows SystemApps folder, a fixed list of install folders
 * and finally shortcut files, and it caches any path it finds. GetPluginShortcut builds on that
 * lookup to produce a ShortcutItem with an icon. The GUID constants are sorted into lists that
 * GetInstallerUtilityLevel maps to an installer level, and ResetPluginInstallerUtility launches
 * the non-admin installer utility, whose exit handler may then launch the admin one. The remaining
 * methods build gallery image paths and check how much per-device data a plugin dictionary holds.
 */
using Calbelia;
using LanbeTro.Models;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Media.Imaging;

namespace LanbeTro.Helpers
{
    public static class PluginHelper
    {
        /// <summary>
        /// Plugin GUIDs used as the entries of the lists below; those lists match them with
        /// List.Contains, which is an exact, case-sensitive string comparison.
        /// </summary>
        public const string ACROBAT_READER_PLUGIN_GUID = "131719d1-666b-4075-adab-7ab6b5255713";
        public const string ACROBAT_PLUGIN_GUID = "171d75ca-a79f-4788-9cb6-3b38c94ec13b";
        public const string EDGE_PLUGIN_GUID = "26f0bda7-21d1-43a0-8a5a-b2b7ceb8ba1f";
        public const string EDGE_CHROMIUM_PLUGIN_GUID = "dfbaf1b7-a4fe-4f9c-9806-c332d47e9224";
        public const string CHROME_PLUGIN_GUID = "26f0bda7-7562-4c58-8a25-ddb00e9ebabd";
        public const string FIREFOX_PLUGIN_GUID = "26f0bda7-f03f-4e6e-a862-fe90c126ed84";
        public const string EXCEL_PLUGIN_GUID = "4caa44eb-cdf0-4ecd-b823-38b28187e59a";
        public const string PREMIERE_PLUGIN_GUID = "5a41d08c-ea91-4958-8543-8721072c6924";
        public const string SPOTIFY_GUID = "5bca6be6-fed8-4423-b509-82de912402ee";
        public const string ILLUSTRATOR_PLUGIN_GUID = "74350dfc-af50-4c6d-a794-713241725690";
        public const string INDESIGN_PLUGIN_GUID = "847b44c9-a9c5-45f7-927a-a6e1960ad317";
        public const string GLOBAL_PLUGIN_GUID = "9ce6ef53-2501-4ecc-93fe-06a076b1695e";
        public const string POWERPOINT_PLUGIN_GUID = "abc9594a-1092-4a3a-8a1d-d05e602a10b8";
        public const string PHOTOSHOP_PLUGIN_GUID = "b230b36c-c624-40e3-a120-5486fdf4df0e";
        public const string WORD_PLUGIN_GUID = "ca7c0911-fbf7-4e87-9c23-25987358303b";
        public const string LIGHTROOM_PLUGIN_GUID = "e9710460-cf66-49a2-80ed-5ee8a1b267e5";
        public const string VLC_PLUGIN_GUID = "fa2fecf3-5cb5-4c82-a55e-9f1dbd4ca7c8";
        public const string Zoom_PLUGIN_GUID = "3a1386c9-926f-4e5a-97b9-7d500db06f51";
        public const string Teams_PLUGIN_GUID = "190ff3c4-36ad-41e6-a0b7-47c25f182ece";

        /// <summary>
        /// Folders GetApplicationPathInKnownFolders searches, in this order, for the executable
        /// itself. The paths are built once at type initialisation, so later changes to the
        /// environment are not seen, and entries that do not exist are skipped at search time.
        /// </summary>
        private static readonly List<string> KnownFolderList = new List<string>
        {
            @"C:\Program Files\Microsoft Office\root\Office16\",
            @"C:\Program Files (x86)\Microsoft Office\root\Office16\",
            @"C:\Program Files\Microsoft Office 16\ClientX86\Root\Office16\",
            @"C:\Program Files (x86)\Microsoft Office 16\ClientX64\Root\Office16\",
            @"C:\Program Files\Microsoft Office\Office15\",
            @"C:\Program Files (x86)\Microsoft Office\Office15\",
            @"C:\Program Files\Microsoft Office 15\ClientX86\Root\Office15\",
            @"C:\Program Files (x86)\Microsoft Office 15\ClientX64\Root\Office15\",
            @"C:\Program Files\Microsoft Office\Office14\",
            @"C:\Program Files (x86)\Microsoft Office\Office14\",
            @"C:\Program Files\Microsoft Office 14\ClientX86\Root\Office14\",
            @"C:\Program Files (x86)\Microsoft Office 14\ClientX64\Root\Office14\",
            @"c:\Program Files\Adobe\Adobe Lightroom Classic CC\",
            Environment.ExpandEnvironmentVariables("%appdata%"),
            @"c:\Program Files\Adobe\",
            Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory),
            Environment.GetFolderPath(Environment.SpecialFolder.CommonDesktopDirectory),
            Environment.GetFolderPath(Environment.SpecialFolder.StartMenu),
            Environment.GetFolderPath(Environment.SpecialFolder.CommonStartMenu) + @"\Programs\Accessories",
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\Microsoft\Internet Explorer\Quick Launch\User Pinned\TaskBar"
        };

        /// <summary>
        /// Folders GetApplicationFromShortcutsFolders scans for .lnk files, only at their top
        /// level; this is the last source GetApplicationExePath tries.
        /// </summary>
        private static readonly List<string> SpecialFolderList = new List<string>
        {
            Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory),
            Environment.GetFolderPath(Environment.SpecialFolder.CommonDesktopDirectory),
            Environment.GetFolderPath(Environment.SpecialFolder.StartMenu),
            Environment.GetFolderPath(Environment.SpecialFolder.CommonStartMenu),
            Environment.GetFolderPath(Environment.SpecialFolder.CommonStartMenu) + @"\Programs\Accessories",
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\Microsoft\Internet Explorer\Quick Launch\User Pinned\TaskBar",
        };

        /// <summary>
        /// GUIDs whose installer needs elevation. GetInstallerUtilityLevel checks this list before
        /// RequireInstallerList, so a GUID in both lists would map to ADMIN.
        /// </summary>
        public static List<string> RequireAdminInstallerList = new List<string>
        {
            PHOTOSHOP_PLUGIN_GUID,
            PREMIERE_PLUGIN_GUID,
            ILLUSTRATOR_PLUGIN_GUID,
            INDESIGN_PLUGIN_GUID,
            LIGHTROOM_PLUGIN_GUID
        };

        public static List<string> RequireInstallerList = new List<string>
        {
            EXCEL_PLUGIN_GUID,
            POWERPOINT_PLUGIN_GUID,
            WORD_PLUGIN_GUID
        };

        /// <summary>
        /// GUIDs kept apart from both installer lists; GetInstallerUtilityLevel does not look at
        /// this list, so these GUIDs map to NONE there.
        /// </summary>
        public static List<string> KeyInjectionList = new List<string>
        {
            CHROME_PLUGIN_GUID,
            EDGE_PLUGIN_GUID,
            EDGE_CHROMIUM_PLUGIN_GUID,
            FIREFOX_PLUGIN_GUID,
            SPOTIFY_GUID,
            VLC_PLUGIN_GUID,
            ACROBAT_PLUGIN_GUID,
            ACROBAT_READER_PLUGIN_GUID,
            Zoom_PLUGIN_GUID,
            Teams_PLUGIN_GUID
        };

        /// <summary>
        /// Maps a plugin GUID to the installer it needs; null, blank or unlisted GUIDs give NONE.
        /// Example: PHOTOSHOP_PLUGIN_GUID gives ADMIN, WORD_PLUGIN_GUID gives NON_ADMIN and
        /// CHROME_PLUGIN_GUID gives NONE.
        /// </summary>
        public static PluginInstallerLevel GetInstallerUtilityLevel(string guid)
        {
            if (!string.IsNullOrWhiteSpace(guid))
            {
                if (RequireAdminInstallerList.Contains(guid))
                {
                    return PluginInstallerLevel.ADMIN;
                }
                else if (RequireInstallerList.Contains(guid))
                {
                    return PluginInstallerLevel.NON_ADMIN;
                }
            }
            return PluginInstallerLevel.NONE;
        }

        /// <summary>
        /// Returns the full path of executableName, or an empty string when no source finds it. A
        /// found path is written to the DirectoryHelper cache, but a miss is not cached, so the
        /// next call searches every source again.
        /// </summary>
        public static string GetApplicationExePath(string executableName, bool skipCache = false)
        {
            string filePath = string.Empty;
            // A cached path is used only if it is non-blank and the file still exists. Passing
            // skipCache as true forces a fresh search, whose result is then passed to
            // AddAppPathToCache.
            if (DirectoryHelper.CachedPluginFilePathDictionary.ContainsKey(executableName) && !string.IsNullOrWhiteSpace(DirectoryHelper.CachedPluginFilePathDictionary[executableName]) && File.Exists(DirectoryHelper.CachedPluginFilePathDictionary[executableName]) && !skipCache)
            {
                filePath = DirectoryHelper.CachedPluginFilePathDictionary[executableName];
                GarlanixTracer.TraceInformation($"PluginApplicationScanner.GetApplicationExePath({executableName}) - Found exe path in cached dictionary: {filePath}");
            }
            else
            {
                // The sources are tried in order and the first non-blank answer wins, so a
                // registry entry takes precedence over any copy of the exe found in folders or
                // shortcuts.
                filePath = GetApplicationPathFromRegistry(executableName);
                if (string.IsNullOrWhiteSpace(filePath))
                {
                    filePath = GetApplicationPathInSystemFolder(executableName);

                    if (string.IsNullOrWhiteSpace(filePath))
                    {
                        filePath = GetApplicationPathInKnownFolders(executableName);

                        if (string.IsNullOrWhiteSpace(filePath))
                        {
                            filePath = GetApplicationFromShortcutsFolders(executableName);
                        }
                    }
                }

                if (!string.IsNullOrWhiteSpace(filePath))
                {
                    GarlanixTracer.TraceInformation($"PluginApplicationScanner.GetApplicationExePath({executableName}) - Found exe path: {filePath}");
                    DirectoryHelper.AddAppPathToCache(executableName, filePath);
                }
                else
                {
                    GarlanixTracer.TraceWarning($"PluginApplicationScanner.GetApplicationExePath({executableName}) - Could not find exe path");
                }
            }
            return filePath;
        }

        /// <summary>
        /// Returns the target of the first shortcut, across SpecialFolderList in order, whose
        /// resolved path contains executableName as a case-sensitive substring. Example: searching
        /// for word.exe also matches a shortcut that resolves to winword.exe, because the match is
        /// a substring test.
        /// </summary>
        private static string GetApplicationFromShortcutsFolders(string executableName)
        {
            foreach (var specialFolder in SpecialFolderList)
            {
                if (Directory.Exists(specialFolder))
                {
                    foreach (var linkFile in Directory.GetFiles(specialFolder, "*.lnk"))
                    {
                        // A null result from the resolver is skipped, so the search moves on to
                        // the next shortcut rather than ending.
                        var shortcutItem = ShortcutHelper.ResolveShortcutWithCacheCheck(linkFile);

                        if (shortcutItem != null && shortcutItem.FullPath.Contains(executableName))
                        {
                            return shortcutItem.FullPath;
                        }
                    }
                }
            }

            GarlanixTracer.TraceInformation($"PluginApplicationScanner.GetApplicationFromShortcutsFolders({executableName}) - Failed");
            return string.Empty;
        }

        /// <summary>
        /// Reads the default value of the App Paths subkey whose name matches executableName
        /// ignoring case, with double quotes stripped. Returns empty if the key, the subkey or the
        /// value is missing or blank.
        /// </summary>
        private static string GetApplicationPathFromRegistry(string executableName)
        {
            var filePath = string.Empty;
            //Check local machine
            var appPathRegistryKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths";
            using (RegistryKey registryRootFolder = Registry.LocalMachine.OpenSubKey(appPathRegistryKey))
            {
                if (registryRootFolder != null)
                {
                    var subKeys = registryRootFolder.GetSubKeyNames();

                    foreach (var subKeyName in subKeys)
                    {
                        // Subkeys are walked instead of opened by name so that the match can
                        // ignore case; the loop stops at the first matching subkey that opens.
                        if (subKeyName.Equals(executableName, System.StringComparison.InvariantCultureIgnoreCase))
                        {
                            var applicationRegistryKey = registryRootFolder.OpenSubKey(subKeyName);
                            if (applicationRegistryKey != null)
                            {
                                // GetValue(null) reads the key's unnamed default value; a value
                                // that is not a string becomes null through the as cast and counts
                                // as not found.
                                object val = applicationRegistryKey.GetValue(null);
                                applicationRegistryKey.Close();
                                filePath = val as string;
                                if (string.IsNullOrWhiteSpace(filePath))
                                {
                                    break;
                                }
                                // Surrounding quotes are removed, so a stored value of
                                // "C:\App\app.exe" with quotes becomes C:\App\app.exe.
                                filePath = filePath.Replace("\"", "");
                                break;
                            }
                        }
                    }
                }
            }

            if (string.IsNullOrWhiteSpace(filePath))
            {
                GarlanixTracer.TraceInformation($"PluginApplicationScanner.GetApplicationPathFromRegistry({executableName}) - Failed");
            }
            return filePath;
        }

        /// <summary>
        /// Searches only the immediate subfolders of the Windows SystemApps folder and returns the
        /// matching path with any double quotes removed.
        /// </summary>
        private static string GetApplicationPathInSystemFolder(string executableName)
        {
            var systemAppsDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Windows) + @"\SystemApps";
            if (Directory.Exists(systemAppsDirectory))
            {
                foreach (var directory in Directory.GetDirectories(systemAppsDirectory))
                {
                    // The .exe replacement below is case-sensitive, so for Foo.EXE nothing is
                    // replaced and the folder name must contain Foo.EXE itself.
                    var folderName = Path.GetFileName(directory);
                    // SystemApps folder names start with the app name followed by an underscore,
                    // so "Foo.exe" is matched by a folder name containing "Foo_" that holds the exe.
                    if (folderName != null && folderName.Contains(executableName.Replace(".exe", "_")) && File.Exists(directory + @"\" + executableName))
                    {
                        return (directory + @"\" + executableName).Replace("\"", "");
                    }
                }
            }
            GarlanixTracer.TraceInformation($"PluginApplicationScanner.GetApplicationPathInSystemFolder({executableName}) - Failed");
            return string.Empty;
        }

        /// <summary>
        /// For each existing folder in KnownFolderList, looks for executableName directly inside
        /// it, then recursively inside any subfolder whose path contains the executable's name
        /// without its extension. The first hit wins. Example: for EXCEL.EXE, every subfolder whose
        /// path contains EXCEL is searched along with all of its descendants.
        /// </summary>
        private static string GetApplicationPathInKnownFolders(string executableName)
        {
            foreach (var knownFolder in KnownFolderList)
            {
                if (Directory.Exists(knownFolder))
                {
                    var files = Directory.GetFiles(knownFolder, executableName, System.IO.SearchOption.TopDirectoryOnly);
                    // A direct match inside the known folder is returned before any of its
                    // subfolders are searched.
                    if (files.Any())
                    {
                        GarlanixTracer.TraceInformation($"PluginApplicationScanner.GetApplicationPathInKnownFolders({executableName}) - Found exe in path: {files.First()}");
                        return files.First();
                    }

                    foreach (var subdirectory in Directory.GetDirectories(knownFolder))
                    {
                        // The test runs on the whole subfolder path, not just the folder's name,
                        // and is case-sensitive, so EXCEL does not match a folder named Excel.
                        if (subdirectory.Contains(Path.GetFileNameWithoutExtension(executableName)))
                        {
                            // A subtree that cannot be read causes only that subfolder to be
                            // skipped; errors of other types are not caught here.
                            try
                            {
                                files = Directory.GetFiles(subdirectory, executableName, System.IO.SearchOption.AllDirectories);
                            }
                            catch (UnauthorizedAccessException)
                            {
                                continue;
                            }
                            if (files.Any())
                            {
                                return files.First();
                            }
                        }
                    }
                } 
            }
            GarlanixTracer.TraceInformation($"PluginApplicationScanner.GetApplicationPathInKnownFolders({executableName}) - Failed");
            return string.Empty;
        }

        /// <summary>
        /// Returns true when exePath exists and the leading number of its ProductVersion is at
        /// least minVersion[0]. Later components of either version are ignored, and minVersion must
        /// hold at least one element. A missing ProductVersion is read as 0.
        /// </summary>
        public static bool DoesApplicationPassVersionRequirements(string exePath, List<int> minVersion)
        {
            if (File.Exists(exePath))
            {
                var info = FileVersionInfo.GetVersionInfo(exePath);
                var appVersion = info.ProductVersion != null ? info.ProductVersion.Split('.') : new[] { "0" };

                GarlanixTracer.TraceInformation($"[PluginScanner] The current exe version at {exePath} is {string.Join(",", appVersion)}. The minimum allowed version is {string.Join(",", minVersion)}");

                // Example: a ProductVersion of 21.3.1 gives 21, which passes a minimum of 20.
                if (int.TryParse(appVersion[0], out int installedVer) && installedVer >= minVersion[0])
                {
                    GarlanixTracer.TraceInformation($"[PluginScanner] {exePath} is a authorized version. Returning true...");
                    return true;
                }
                // Second attempt, for versions separated by commas: 12,0,1 fails the dot split
                // because the whole string is not an integer, but splitting on commas yields 12.
                appVersion = info.ProductVersion != null ? info.ProductVersion.Split(',') : new[] { "0" };

                GarlanixTracer.TraceInformation($"[PluginScanner] The current exe version at {exePath} is {string.Join(",", appVersion)}. The minimum allowed version is {string.Join(",", minVersion)}");

                if (int.TryParse(appVersion[0], out installedVer) && installedVer >= minVersion[0])
                {
                    GarlanixTracer.TraceInformation($"[PluginScanner] {exePath} is a authorized version. Returning true...");
                    return true;
                }
                GarlanixTracer.TraceInformation($"[PluginScanner] {exePath.Substring(exePath.LastIndexOf(@"\", StringComparison.Ordinal) + 1)} is deprecated!. Returning false...");
            }
            return false;
        }

        /// <summary>
        /// Builds a custom ShortcutItem for a located plugin application, or returns null when its
        /// executable cannot be found or no longer exists. A blank FilePath is filled in by
        /// GetApplicationExePath and written back into applicationSearchResult, so the caller's
        /// object is changed even when null is returned.
        /// </summary>
        public static ShortcutItem GetPluginShortcut(ApplicationSearchResult applicationSearchResult)
        {
            if (string.IsNullOrWhiteSpace(applicationSearchResult.FilePath))
            {
                applicationSearchResult.FilePath = GetApplicationExePath(applicationSearchResult.ExeName, false);
            }

            if (!string.IsNullOrWhiteSpace(applicationSearchResult.FilePath) && File.Exists(applicationSearchResult.FilePath))
            {
                var pluginShortcut = new ShortcutItem(ShortcutItem.ShortcutItemType.Custom, applicationSearchResult.Name, applicationSearchResult.Guid, applicationSearchResult.FilePath, null, null)
                {
                    Exe = applicationSearchResult.ExeName,
                    IconPath = applicationSearchResult.Icon
                };

                // If the icon cannot be loaded, for example because Icon is null or is a relative
                // path that Uri cannot parse, the error is logged and the shortcut is still
                // returned without bitmaps.
                try
                {
                    BitmapImage bitmap = new BitmapImage();
                    bitmap.BeginInit();
                    // OnLoad reads the whole image during EndInit, so the icon file is not left
                    // open after this method returns.
                    bitmap.CacheOption = BitmapCacheOption.OnLoad;
                    bitmap.UriSource = new Uri(applicationSearchResult.Icon);
                    bitmap.EndInit();
                    pluginShortcut.IconSmallBitmap = bitmap;
                    // The same bitmap instance is used for both the small and the large icon.
                    pluginShortcut.IconLargeBitmap = bitmap;
                    
                }
                catch (Exception ex)
                {
                    GarlanixTracer.TraceWarning($"GetPluginShortcut({pluginShortcut.FullPath}): Caught Exception extracting icons for plugin app: {ex.Message}");
                }
                return pluginShortcut;
            }

            return null;
        }

        /// <summary>
        /// Launches the non-admin installer utility and returns without waiting. If that utility
        /// exits with code 4097, InstallerProcess_Exited then launches the admin utility.
        /// </summary>
        public static void ResetPluginInstallerUtility()
        {
            ResetNonAdminPluginInstallerUtility();
        }
        
        private static void ResetNonAdminPluginInstallerUtility()
        {
            GarlanixTracer.TraceInformation($"PluginApplicationScanner.ResetNonAdminPluginInstallerUtility() - Start");
            // EnableRaisingEvents must be true for Exited to fire. Once the process has started,
            // the handler is responsible for disposing this Process object.
            var pluginInstallerProcess = new Process { StartInfo = { FileName = SpecialFolder.GetFolderPath(SpecialFolder.SpecialFolderId.InstallLocation) + @"\PlugInInstallerUtility2.exe", Arguments = "/k" }, EnableRaisingEvents = true };
            pluginInstallerProcess.Exited += InstallerProcess_Exited;

            try
            {
                if (pluginInstallerProcess.Start())
                {
                    GarlanixTracer.TraceInformation("PluginApplicationScanner.ResetNonAdminPluginInstallerUtility() - PluginInstallerUtility2.exe executed with following command line: " + pluginInstallerProcess.StartInfo.Arguments);
                }
            }
            catch (Exception e)
            {
                GarlanixTracer.TraceException(e);
                // Start threw, so Exited will not run, and the Process object is disposed here
                // instead.
                pluginInstallerProcess.Dispose();
            }
        }

        /// <summary>
        /// Starts PlugInInstallerUtility.exe with /k; in this class it is called only from
        /// InstallerProcess_Exited. The Process object is disposed right after starting, which
        /// releases the handle without stopping the program or waiting for it.
        /// </summary>
        private static void ResetAdminPluginInstallerUtility()
        {
            GarlanixTracer.TraceInformation($"PluginApplicationScanner.ResetAdminPluginInstallerUtility() - Start");
            var pluginInstallerProcess = new Process { StartInfo = { FileName = SpecialFolder.GetFolderPath(SpecialFolder.SpecialFolderId.InstallLocation) + @"\PlugInInstallerUtility.exe", Arguments = "/k" } };
            try
            {
                pluginInstallerProcess.EnableRaisingEvents = true;
                if (pluginInstallerProcess.Start())
                {
                    GarlanixTracer.TraceInformation("PluginApplicationScanner.ResetAdminPluginInstallerUtility() - PluginInstallerUtility.exe executed with following command line: " + pluginInstallerProcess.StartInfo.Arguments);
                }
            }
            catch (Exception e)
            {
                GarlanixTracer.TraceException(e);
            }
            pluginInstallerProcess.Dispose();
        }

        /// <summary>
        /// Runs asynchronously when the non-admin utility exits. Exit code 4097 leads to one run of
        /// the admin utility, and any other code is only logged. The sender is disposed here, so
        /// nothing else may use it afterwards.
        /// </summary>
        private static void InstallerProcess_Exited(object sender, EventArgs e)
        {
            var resultCode = ((Process)sender).ExitCode;
            GarlanixTracer.TraceInformation("PluginApplicationScanner.InstallerProcess_Exited() - Result code: " + resultCode);

            if(resultCode == 4097)
            {
                ResetAdminPluginInstallerUtility();
            }
            ((Process)sender).Dispose();
        }

        public static string GetLowResolutionImagePath(string pluginInstallPath, string guid, string imageName, bool fallbackImage = true)
        {
            var imagePath = pluginInstallPath + guid + @"\Gallery\";
            GarlanixTracer.TraceInformation($"MainViewModel.GetImagePath() - Start - Path:{imagePath}, Image:{imageName}");
            if (!string.IsNullOrWhiteSpace(imageName))
            {
                var imageFilePath = imagePath + imageName;
                if (File.Exists(imageFilePath))
                {
                    return imageFilePath;
                }
            }
            if (fallbackImage)
            {
                return new Uri("pack://application:,,,/Resources/unknown@2x.png").ToString();
            }
            return null;
        }
        public static string GetImagePath(string pluginInstallPath, string guid, string imageName, bool fallbackImage = true)
        {
            var imagePath = pluginInstallPath + guid + @"\Gallery\";
            GarlanixTracer.TraceInformation($"MainViewModel.GetImagePath() - Start - Path:{imagePath}, Image:{imageName}");
            if (!string.IsNullOrWhiteSpace(imageName))
            {
                var imageFilePath = imagePath + imageName.Replace(".png", "@2x.png");
                if (File.Exists(imageFilePath))
                {
                    return imageFilePath;
                }
            }
            if (fallbackImage)
            {
                return new Uri("pack://application:,,,/Resources/unknown@2x.png").ToString();
            }
            return null;
        }

        public static string GetImagePaths(string[] pluginInstallPaths, string guid, string imageName)
        {
            foreach (var pluginInstallPath in pluginInstallPaths)
            {
                var imagePath = GetImagePath(pluginInstallPath, guid, imageName, false);
                if (!string.IsNullOrWhiteSpace(imagePath))
                {
                    return imagePath;
                }
            }
            return imageName;
        }

        /// <summary>
        /// Returns true only when the dictionary has the plugin and, for deviceId, both Defaults
        /// and Tools data. The checks run in that order, stop at the first failure and each write
        /// their own trace line. With a non-null dictionary, pluginGuid must not be null, because
        /// Dictionary.ContainsKey throws on a null key.
        /// </summary>
        public static bool IsPluginSupportedByDevice(Dictionary<string, PluginModel> pluginsDictionary, string pluginGuid, uint deviceId)
        {
            if (!ContainsPlugin(pluginsDictionary, pluginGuid) || !ContainsDefaultsData(pluginsDictionary, pluginGuid, deviceId) || !ContainsToolsData(pluginsDictionary, pluginGuid, deviceId))
            {
                GarlanixTracer.TraceInformation($"Plugin {pluginGuid} NOT supported by device: {deviceId}");
                return false;
            }
            GarlanixTracer.TraceInformation($"Plugin {pluginGuid} supported by device: {deviceId}");
            return true;
        }

        public static bool ContainsPlugin(Dictionary<string, PluginModel> pluginsDictionary, string pluginGuid)
        {
            if (pluginsDictionary == null || !pluginsDictionary.ContainsKey(pluginGuid))
            {
                GarlanixTracer.TraceInformation($"Plugin data not found for plugin: {pluginGuid}");
                return false;
            }
            GarlanixTracer.TraceInformation($"Plugin data found for plugin: {pluginGuid}");
            return true;
        }

        /// <summary>
        /// Each Contains method repeats the full chain of null and key checks so that it can be
        /// called on its own; IsPluginSupportedByDevice does not call ContainsDevice.
        /// </summary>
        public static bool ContainsDevice(Dictionary<string, PluginModel> pluginsDictionary, string pluginGuid, uint deviceId)
        {
            if (pluginsDictionary == null || !pluginsDictionary.ContainsKey(pluginGuid) || pluginsDictionary[pluginGuid].Devices == null || !pluginsDictionary[pluginGuid].Devices.ContainsKey(deviceId))
            {
                GarlanixTracer.TraceInformation($"Plugin device data not found for plugin: {pluginGuid} and device: {deviceId}");
                return false;
            }
            GarlanixTracer.TraceInformation($"Plugin device data found for plugin: {pluginGuid} and device: {deviceId}");
            return true;
        }

        /// <summary>
        /// Only null is checked, so any non-null Tools value for the device counts as present.
        /// </summary>
        public static bool ContainsToolsData(Dictionary<string, PluginModel> pluginsDictionary, string pluginGuid, uint deviceId)
        {
            if (pluginsDictionary == null || !pluginsDictionary.ContainsKey(pluginGuid) || pluginsDictionary[pluginGuid].Devices == null || !pluginsDictionary[pluginGuid].Devices.ContainsKey(deviceId) || pluginsDictionary[pluginGuid].Devices[deviceId].Tools == null)
            {
                GarlanixTracer.TraceInformation($"Plugin tool data not found for plugin: {pluginGuid} and device: {deviceId}");
                return false;
            }
            GarlanixTracer.TraceInformation($"Plugin tool data found for plugin: {pluginGuid} and device: {deviceId}");
            return true;
        }

        /// <summary>
        /// Only null is checked, so any non-null Defaults value for the device counts as present.
        /// </summary>
        public static bool ContainsDefaultsData(Dictionary<string, PluginModel> pluginsDictionary, string pluginGuid, uint deviceId)
        {
            if (pluginsDictionary == null || !pluginsDictionary.ContainsKey(pluginGuid) || pluginsDictionary[pluginGuid].Devices == null || !pluginsDictionary[pluginGuid].Devices.ContainsKey(deviceId) || pluginsDictionary[pluginGuid].Devices[deviceId].Defaults == null)
            {
                GarlanixTracer.TraceInformation($"Plugin defaults data not found for plugin: {pluginGuid} and device: {deviceId}");
                return false;
            }
            GarlanixTracer.TraceInformation($"Plugin defaults data found for plugin: {pluginGuid} and device: {deviceId}");
            return true;
        }
        
    }
}
