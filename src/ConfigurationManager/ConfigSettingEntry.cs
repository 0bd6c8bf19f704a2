using System;
using BepInEx;
using BepInEx.Configuration;

namespace ConfigurationManager
{
    #region Setting entry classes

    /// <summary>A setting backed by a config entry; its description's tags carry the attributes.</summary>
    internal sealed class ConfigSettingEntry : SettingEntryBase
    {
        public ConfigSettingEntry(ConfigEntryBase entry, BaseUnityPlugin owner)
        {
            Entry = entry;
            DispName = entry.Definition.Key;
            Category = entry.Definition.Section;
            Description = entry.Description.Description;
            DefaultValue = entry.DefaultValue;
            SetFromAttributes(entry.Description.Tags, owner);
        }

        public ConfigEntryBase Entry { get; }

        public override Type SettingType => Entry.SettingType;

        public override object Get()
        {
            return Entry.BoxedValue;
        }

        protected override void SetValue(object newVal)
        {
            Entry.BoxedValue = newVal;
        }
    }
    #endregion
}
