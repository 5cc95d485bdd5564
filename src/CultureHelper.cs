namespace LanbeTro.Helpers
{
    using System;
    using System.Globalization;

    /// <summary>
    /// The language the program shows, from the current UI culture.
    /// </summary>
    public class CultureHelper
    {
        public static CultureHelper Instance { get; } = new CultureHelper();

        public CultureObject CultureObject => new CultureObject(CultureInfo.CurrentUICulture);
    }

    public class CultureObject
    {
        public CultureObject(CultureInfo culture)
        {
            LanguageCode = culture.TwoLetterISOLanguageName;
            FullNameCode = culture.Name;
        }

        /// <summary>For example "en".</summary>
        public string LanguageCode { get; }

        /// <summary>For example "en-US".</summary>
        public string FullNameCode { get; }
    }

    public static class RegionHelper
    {
        /// <summary>
        /// True when the current culture's region is Japan, as in "ja-JP".
        /// </summary>
        public static bool IsJapanRegion()
        {
            return CultureInfo.CurrentCulture.Name.EndsWith("-JP", StringComparison.OrdinalIgnoreCase);
        }
    }
}
