namespace LanbeTro.Models
{
    using System.Collections.Generic;

    /// <summary>
    /// A plug-in's data for each device it knows, keyed by device id.
    /// </summary>
    public class PluginModel
    {
        public Dictionary<uint, PluginDeviceModel> Devices { get; set; }
    }

    public class PluginDeviceModel
    {
        public object Tools { get; set; }

        public object Defaults { get; set; }
    }
}
