namespace LanbeTro.Models
{
    /// <summary>
    /// An application that a plug-in is for, and where it was found.
    /// </summary>
    public class ApplicationSearchResult
    {
        public string Name { get; set; }

        public string Guid { get; set; }

        public string ExeName { get; set; }

        public string FilePath { get; set; }

        public string Icon { get; set; }
    }
}
