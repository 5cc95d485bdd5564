namespace LanbeTro.Models
{
    /// <summary>
    /// Which installer utility a plug-in needs.
    /// </summary>
    public enum PluginInstallerLevel
    {
        NONE,
        NON_ADMIN,
        ADMIN
    }
}
