namespace Calbelia
{
    using System;
    using System.IO;

    /// <summary>
    /// The program's own folders. Paths end without a separator, so callers append "\name".
    /// </summary>
    public static class SpecialFolder
    {
        public enum SpecialFolderId
        {
            CurrentAppLocation,
            InstallLocation
        }

        public static string GetFolderPath(SpecialFolderId id)
        {
            switch (id)
            {
                case SpecialFolderId.CurrentAppLocation:
                    // The running program's folder.
                    return AppDomain.CurrentDomain.BaseDirectory.TrimEnd('\\', '/');
                case SpecialFolderId.InstallLocation:
                    // The product's helper programs are installed beside its assemblies.
                    return Path.GetDirectoryName(new Uri(typeof(SpecialFolder).Assembly.CodeBase).LocalPath);
                default:
                    throw new ArgumentOutOfRangeException(nameof(id), id, null);
            }
        }
    }
}
