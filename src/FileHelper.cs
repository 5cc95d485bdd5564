using System;
using System.IO;

namespace LanbeTro.Helpers
{
    using System.Collections.Generic;
    using System.Diagnostics;
    using Calbelia;

    public static class FileHelper
    {
        /// <summary>
        /// Opens the first localized help page found through the shell. Returns its path, or null
        /// if Process.Start throws.
        /// </summary>
        public static string OpenGenericHelpPage(string filename)
        {
            GarlanixTracer.TraceInformation($@"Start - filename: {filename}");

            var filePath = GetPathOfOpenGenericHelpPage(filename);

            try
            {
                Process.Start("file://" + filePath);

                return filePath;
            }
            catch (Exception ex)
            {
                GarlanixTracer.TraceError($@"Exception while opening a file :{filePath}");
                GarlanixTracer.TraceException(ex);
            }

            return null;
        }

        /// <summary>
        /// Returns first matching file or null.
        /// Flow: 1. In the Japan region, looks for the "filename" file in folder named after the LanguageCode with a "-JP" suffix
        /// 2. Looks for the "filename" file in folder named after CultureHelper.Instance.CultureObject.FullNameCode
        /// 3. Looks for the "filename" file in folder named after CultureHelper.Instance.CultureObject.LanguageCode
        /// 4. Getting English file
        /// </summary>
        public static string GetPathOfOpenGenericHelpPage(string filename)
        {
            GarlanixTracer.TraceInformation($@"Start - filename: {filename}");

            var cultureObject = CultureHelper.Instance.CultureObject;
            var path = SpecialFolder.GetFolderPath(SpecialFolder.SpecialFolderId.CurrentAppLocation);
            // Order matters: the most specific culture comes first and English last. For a Japan
            // region with LanguageCode "ja", Web\ja-JP is tried, then FullNameCode, then Web\ja,
            // then Web\en.
            var checkPaths = new List<string>();

            if (RegionHelper.IsJapanRegion())
            {
                checkPaths.Add($@"{path}\Web\{cultureObject.LanguageCode}-JP\{filename}.html");
            }

            checkPaths.Add($@"{path}\Web\{cultureObject.FullNameCode}\{filename}.html");
            checkPaths.Add($@"{path}\Web\{cultureObject.LanguageCode}\{filename}.html");
            // English is used only when no localized page exists.
            checkPaths.Add($@"{path}\Web\en\{filename}.html");

            foreach (var checkPath in checkPaths)
            {
                if (File.Exists(checkPath))
                {
                    GarlanixTracer.TraceInformation($@"Returning full path: {checkPath}");

                  return checkPath;
                }
            }
            
            // Null is returned when even the English page is absent.
            GarlanixTracer.TraceWarning($@"Didn't find page at path: {path} language: {cultureObject.LanguageCode} filename: {filename}");

            return null;
        }
    }
}
