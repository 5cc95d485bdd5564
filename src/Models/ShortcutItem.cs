namespace LanbeTro.Models
{
    /// <summary>
    /// An application the program can start. The icons are WPF images, held as object so that this
    /// class loads where WPF does not.
    /// </summary>
    public class ShortcutItem
    {
        public enum ShortcutItemType
        {
            Custom
        }

        public ShortcutItem(ShortcutItemType type, string name, string guid, string fullPath, object iconSmallBitmap, object iconLargeBitmap)
        {
            Type = type;
            Name = name;
            Guid = guid;
            FullPath = fullPath;
            IconSmallBitmap = iconSmallBitmap;
            IconLargeBitmap = iconLargeBitmap;
        }

        public ShortcutItemType Type { get; }

        public string Name { get; }

        public string Guid { get; }

        public string FullPath { get; }

        public string Exe { get; set; }

        public string IconPath { get; set; }

        public object IconSmallBitmap { get; set; }

        public object IconLargeBitmap { get; set; }
    }
}
