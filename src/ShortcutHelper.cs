/*
 * Turns a Windows shortcut (.lnk) into the local path it targets by parsing the shell link's
 * binary layout directly. ResolveShortcutWithCacheCheck reads the file and hands the bytes to
 * ReadLocalTarget, which skips the header and the optional ID list. It then joins two
 * null-terminated strings from the LinkInfo block. Only successful results are cached, so an
 * unreadable or targetless shortcut is read again on every call.
 */
namespace LanbeTro.Helpers
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Text;
    using LanbeTro.Models;

    public static class ShortcutHelper
    {
        private const int ShellLinkHeaderSize = 0x4C;
        private const uint HasLinkTargetIdList = 0x1;
        private const uint HasLinkInfo = 0x2;
        private const uint VolumeIdAndLocalBasePath = 0x1;

        private static readonly Dictionary<string, ShortcutItem> ResolvedShortcuts = new Dictionary<string, ShortcutItem>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Returns the item that a .lnk file points to, or null when it names no local target.
        /// A shortcut resolved once is answered from the cache afterwards.
        /// </summary>
        public static ShortcutItem ResolveShortcutWithCacheCheck(string lnkPath)
        {
            if (ResolvedShortcuts.TryGetValue(lnkPath, out var cached))
            {
                return cached;
            }

            string target;
            try
            {
                // Any exception while reading or parsing lands in the catch below, such as a
                // truncated file making BitConverter read past the end.
                target = ReadLocalTarget(File.ReadAllBytes(lnkPath));
            }
            catch (Exception ex)
            {
                GarlanixTracer.TraceWarning($"ShortcutHelper.ResolveShortcutWithCacheCheck({lnkPath}) - Could not read shortcut: {ex.Message}");
                return null;
            }

            if (string.IsNullOrWhiteSpace(target))
            {
                return null;
            }

            var shortcutItem = new ShortcutItem(ShortcutItem.ShortcutItemType.Custom, Path.GetFileNameWithoutExtension(lnkPath), null, target, null, null);
            ResolvedShortcuts[lnkPath] = shortcutItem;
            return shortcutItem;
        }

        /// <summary>
        /// Reads the local base path and common path suffix from the LinkInfo of a shell link file.
        /// </summary>
        private static string ReadLocalTarget(byte[] link)
        {
            // The first field of a shell link is its header size, which must be 0x4C.
            if (link.Length < ShellLinkHeaderSize || BitConverter.ToUInt32(link, 0) != ShellLinkHeaderSize)
            {
                return null;
            }

            var linkFlags = BitConverter.ToUInt32(link, 20);
            var offset = ShellLinkHeaderSize;
            if ((linkFlags & HasLinkTargetIdList) != 0)
            {
                // The ID list starts with a two-byte size that excludes itself. With a size of
                // 0x14, the LinkInfo starts at 0x4C + 2 + 0x14 = 0x62.
                offset += 2 + BitConverter.ToUInt16(link, offset);
            }

            if ((linkFlags & HasLinkInfo) == 0 || (BitConverter.ToUInt32(link, offset + 8) & VolumeIdAndLocalBasePath) == 0)
            {
                return null;
            }

            // Both offsets count from the start of the LinkInfo block, not from the start of the
            // file.
            var localBasePathOffset = BitConverter.ToInt32(link, offset + 16);
            var commonPathSuffixOffset = BitConverter.ToInt32(link, offset + 24);
            return ReadNullTerminatedString(link, offset + localBasePathOffset) + ReadNullTerminatedString(link, offset + commonPathSuffixOffset);
        }

        private static string ReadNullTerminatedString(byte[] data, int start)
        {
            var end = Array.IndexOf(data, (byte)0, start);
            // Without a terminator, the string runs to the end of the array.
            return Encoding.Default.GetString(data, start, (end < 0 ? data.Length : end) - start);
        }
    }
}
