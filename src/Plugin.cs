/*
 * Holds a plugin's translations: a container whose list of LocalizedString entries starts empty,
 * each entry pairing an ID with a string value.
 */
using System.Collections.Generic;

namespace LanbeTro.Helpers
{
    public class PluginTranslationObject
    {
        public List<LocalizedString> LocalizedStrings { get; set; }
        public PluginTranslationObject()
        {
            LocalizedStrings = new List<LocalizedString>();
        }
    }
    public class LocalizedString
    {
        public string ID { get; set; }
        public string value { get; set; }
        public LocalizedString() {}
    }
}
