/*
 * Tests PluginHelper against the real machine. The tests write App Paths entries under
 * HKEY_LOCAL_MACHINE, files on the desktop and in the temp folder, and a minimal shell link file,
 * and they wait for an installer utility's log. The exe path cache in DirectoryHelper is shared,
 * so a lookup can still succeed after its registry key is gone unless the cache is skipped. The
 * registry, desktop and gallery tests remove what they create in finally blocks.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using Calbelia;
using LanbeTro.Helpers;
using LanbeTro.Models;
using Microsoft.Win32;
using Xunit;

public class PluginHelperTests
{
    /// <summary>
    /// The image lookups return this pack URI when the image is not found and a fallback is wanted.
    /// </summary>
    private const string Fallback = "pack://application:,,,/Resources/unknown@2x.png";

    static PluginHelperTests()
    {
        // A WPF program registers the pack:// scheme when it starts; this does that part here.
        Assert.Equal("pack", System.IO.Packaging.PackUriHelper.UriSchemePack);
    }

    [Fact]
    public void GetInstallerUtilityLevel_ChecksTheAdminListFirst()
    {
        Assert.Equal(PluginInstallerLevel.ADMIN, PluginHelper.GetInstallerUtilityLevel(PluginHelper.PHOTOSHOP_PLUGIN_GUID));
        Assert.Equal(PluginInstallerLevel.NON_ADMIN, PluginHelper.GetInstallerUtilityLevel(PluginHelper.WORD_PLUGIN_GUID));
        Assert.Equal(PluginInstallerLevel.NONE, PluginHelper.GetInstallerUtilityLevel(PluginHelper.CHROME_PLUGIN_GUID));
        Assert.Equal(PluginInstallerLevel.NONE, PluginHelper.GetInstallerUtilityLevel(" "));
    }

    [Fact]
    public void GetApplicationExePath_FindsAppPathsEntry_CachesIt_AndSkipsTheCacheOnRequest()
    {
        // A fresh GUID name keeps the test clear of real App Paths entries and of names already in
        // the shared cache.
        var exe = Guid.NewGuid().ToString("N") + ".exe";
        var file = Path.GetTempFileName();
        var keyPath = @"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\" + exe;
        try
        {
            using (var key = Registry.LocalMachine.CreateSubKey(keyPath))
            {
                // The default value holds the path in quotes, and the lookup is expected to return
                // it without them.
                key.SetValue(null, "\"" + file + "\"");
            }
            // Asking in upper case still finds the key. The cache entry under the original case is
            // also found, because the cache compares names ignoring case.
            Assert.Equal(file, PluginHelper.GetApplicationExePath(exe.ToUpperInvariant()));
            Assert.Equal(file, DirectoryHelper.CachedPluginFilePathDictionary[exe]);

            Registry.LocalMachine.DeleteSubKeyTree(keyPath);
            // The key is gone, so this answer comes from the cache. Passing true skips the cache,
            // finds nothing and gives an empty string.
            Assert.Equal(file, PluginHelper.GetApplicationExePath(exe));
            Assert.Equal(string.Empty, PluginHelper.GetApplicationExePath(exe, true));
        }
        finally
        {
            Registry.LocalMachine.DeleteSubKeyTree(keyPath, false);
            File.Delete(file);
        }
    }

    [Fact]
    public void GetApplicationExePath_SearchesKnownFoldersThenShortcuts()
    {
        var desktop = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
        var name = Guid.NewGuid().ToString("N");
        var created = !Directory.Exists(desktop);
        var nested = Path.Combine(desktop, name + "-app", "bin");
        try
        {
            Directory.CreateDirectory(nested);
            File.WriteAllText(Path.Combine(desktop, name + "top.exe"), "");
            File.WriteAllText(Path.Combine(nested, name + ".exe"), "");
            // The shortcut's target never exists on disk, so the third lookup can only succeed
            // through the path stored in the shortcut.
            WriteShortcut(Path.Combine(desktop, name + ".lnk"), $@"C:\Apps\{name}link.exe");

            Assert.Equal(Path.Combine(desktop, name + "top.exe"), PluginHelper.GetApplicationExePath(name + "top.exe"));
            Assert.Equal(Path.Combine(nested, name + ".exe"), PluginHelper.GetApplicationExePath(name + ".exe"));
            Assert.Equal($@"C:\Apps\{name}link.exe", PluginHelper.GetApplicationExePath(name + "link.exe"));
            Assert.Equal(string.Empty, PluginHelper.GetApplicationExePath(name + "none.exe"));
        }
        finally
        {
            Directory.Delete(Path.Combine(desktop, name + "-app"), true);
            foreach (var file in Directory.GetFiles(desktop, name + "*"))
            {
                File.Delete(file);
            }
            if (created)
            {
                Directory.Delete(desktop);
            }
        }
    }

    /// <summary>A shell link file whose LinkInfo holds only a local base path.</summary>
    private static void WriteShortcut(string lnkPath, string target)
    {
        // The target's own terminator ends the local base path. The extra zero byte written last
        // is an empty common path suffix.
        var path = Encoding.ASCII.GetBytes(target + "\0");
        using (var writer = new BinaryWriter(File.Create(lnkPath)))
        {
            // Header: size 0x4C, then a 16-byte zero class id, then link flags 0x2 at offset 20,
            // so there is a LinkInfo but no ID list. The padding fills the header to 4 + 16 + 4 +
            // 52 = 0x4C bytes.
            writer.Write(0x4C);
            writer.Write(new byte[16]);
            writer.Write(0x2);
            writer.Write(new byte[0x4C - 24]);
            // LinkInfo at 0x4C holds seven ints filling its 0x1C-byte header: total size, header
            // size, flags 0x1 at +8, two zero offsets, the local base path offset 0x1C at +16, and
            // the suffix offset at +24 pointing just past the path.
            writer.Write(0x1C + path.Length + 1);
            writer.Write(0x1C);
            writer.Write(0x1);
            writer.Write(0);
            writer.Write(0x1C);
            writer.Write(0);
            writer.Write(0x1C + path.Length);
            writer.Write(path);
            writer.Write((byte)0);
        }
    }

    [Fact]
    public void DoesApplicationPassVersionRequirements_ComparesTheMajorProductVersion()
    {
        // The library's product version is 1.0.0; the tests' is "2,5,0".
        var library = typeof(PluginHelper).Assembly.Location;
        var tests = typeof(PluginHelperTests).Assembly.Location;

        // Major version 1 is in the list alongside 9, so one match is enough. A missing file fails
        // even against 0.
        Assert.True(PluginHelper.DoesApplicationPassVersionRequirements(library, new List<int> { 1, 9 }));
        Assert.False(PluginHelper.DoesApplicationPassVersionRequirements(library, new List<int> { 2 }));
        Assert.True(PluginHelper.DoesApplicationPassVersionRequirements(tests, new List<int> { 2 }));
        Assert.False(PluginHelper.DoesApplicationPassVersionRequirements(tests, new List<int> { 3 }));
        Assert.False(PluginHelper.DoesApplicationPassVersionRequirements(library + ".missing", new List<int> { 0 }));
    }

    [Fact]
    public void GalleryImagePaths_FindTheImageOrFallBack()
    {
        // The trailing separator lets the expected paths below be built by plain string
        // concatenation.
        var root = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
        var empty = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
        var gallery = Path.Combine(root, "guid", "Gallery");
        try
        {
            Directory.CreateDirectory(gallery);
            File.WriteAllText(Path.Combine(gallery, "low.png"), "");
            File.WriteAllText(Path.Combine(gallery, "high@2x.png"), "");

            Assert.Equal(root + @"guid\Gallery\low.png", PluginHelper.GetLowResolutionImagePath(root, "guid", "low.png"));
            Assert.Equal(Fallback, PluginHelper.GetLowResolutionImagePath(root, "guid", "high.png"));
            Assert.Null(PluginHelper.GetLowResolutionImagePath(root, "guid", "high.png", false));

            Assert.Equal(root + @"guid\Gallery\high@2x.png", PluginHelper.GetImagePath(root, "guid", "high.png"));
            Assert.Equal(Fallback, PluginHelper.GetImagePath(root, "guid", "low.png"));
            Assert.Null(PluginHelper.GetImagePath(root, "guid", "", false));

            // Roots are tried in order, and the empty root has no gallery. When no root has the
            // @2x image, GetImagePaths returns the bare image name rather than the pack fallback.
            Assert.Equal(root + @"guid\Gallery\high@2x.png", PluginHelper.GetImagePaths(new[] { empty, root }, "guid", "high.png"));
            Assert.Equal("low.png", PluginHelper.GetImagePaths(new[] { empty, root }, "guid", "low.png"));
        }
        finally
        {
            Directory.Delete(root, true);
        }
    }

    [Fact]
    public void IsPluginSupportedByDevice_NeedsThePluginDeviceToolsAndDefaults()
    {
        var plugins = new Dictionary<string, PluginModel>
        {
            ["full"] = new PluginModel { Devices = new Dictionary<uint, PluginDeviceModel> { [7] = new PluginDeviceModel { Tools = "t", Defaults = "d" } } },
            ["noTools"] = new PluginModel { Devices = new Dictionary<uint, PluginDeviceModel> { [7] = new PluginDeviceModel { Defaults = "d" } } },
            ["noDefaults"] = new PluginModel { Devices = new Dictionary<uint, PluginDeviceModel> { [7] = new PluginDeviceModel { Tools = "t" } } },
            ["noDevices"] = new PluginModel()
        };

        // Support needs the plugin, an entry for the device, and non-null Tools and Defaults. A
        // plugin with null Devices, or a null dictionary, gives false rather than throwing.
        Assert.True(PluginHelper.IsPluginSupportedByDevice(plugins, "full", 7));
        Assert.True(PluginHelper.ContainsDevice(plugins, "noTools", 7));
        Assert.False(PluginHelper.IsPluginSupportedByDevice(plugins, "full", 8));
        Assert.False(PluginHelper.ContainsDevice(plugins, "full", 8));
        Assert.False(PluginHelper.IsPluginSupportedByDevice(plugins, "noTools", 7));
        Assert.False(PluginHelper.ContainsToolsData(plugins, "noTools", 7));
        Assert.False(PluginHelper.IsPluginSupportedByDevice(plugins, "noDefaults", 7));
        Assert.False(PluginHelper.ContainsDefaultsData(plugins, "noDefaults", 7));
        Assert.False(PluginHelper.ContainsDevice(plugins, "noDevices", 7));
        Assert.False(PluginHelper.IsPluginSupportedByDevice(plugins, "other", 7));
        Assert.False(PluginHelper.ContainsPlugin(null, "full"));
    }

    [Fact]
    public void ResetPluginInstallerUtility_RunsTheNonAdminUtilityOnly()
    {
        var log = Path.Combine(SpecialFolder.GetFolderPath(SpecialFolder.SpecialFolderId.InstallLocation), "PlugInInstallerUtility.log");
        // Removes any log from an earlier run. File.Delete does not throw when the file is absent.
        File.Delete(log);

        PluginHelper.ResetPluginInstallerUtility();

        // Polls every 100 ms, for up to about ten seconds, for the utility to create the log. It
        // then waits half a second more before reading the log.
        for (var waited = 0; !File.Exists(log) && waited < 10000; waited += 100)
        {
            Thread.Sleep(100);
        }
        Thread.Sleep(500);
        // Only the non-admin utility, run with /k, should have written to the log.
        Assert.Equal(new[] { "PlugInInstallerUtility2.exe /k" }, File.ReadAllLines(log));
    }
}
