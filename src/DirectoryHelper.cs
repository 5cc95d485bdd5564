namespace LanbeTro.Helpers
{
    using System;
    using System.Collections.Generic;

    public static class DirectoryHelper
    {
        /// <summary>
        /// Paths of the applications found so far, keyed by exe name, which Windows compares without case.
        /// </summary>
        public static Dictionary<string, string> CachedPluginFilePathDictionary { get; } = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public static void AddAppPathToCache(string executableName, string filePath)
        {
            CachedPluginFilePathDictionary[executableName] = filePath;
        }
    }
}
