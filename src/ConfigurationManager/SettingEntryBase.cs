/*
 * Holds what every listed setting shares: subclasses supply the type and the actual read and
 * write, while SetFromAttributes fills the metadata and Set routes each write through the
 * read-only check.
 */
using System;
using System.ComponentModel;
using BepInEx;

namespace ConfigurationManager
{
    #region Setting entry classes

    /// <summary>
    /// One setting the window lists: a config entry or a plug-in property. Attributes fill what the
    /// owner declared; a read-only setting takes no writes.
    /// </summary>
    internal abstract class SettingEntryBase
    {
        public BaseUnityPlugin PluginInstance { get; private set; }
        public BepInPlugin PluginInfo { get; private set; }
        /// <summary>
        /// Null means no attribute gave a value, which is different from an explicit false.
        /// </summary>
        public bool? Browsable { get; protected set; }
        public bool? ReadOnly { get; protected set; }
        public bool IsGetterOnly { get; protected set; }
        public virtual string DispName { get; protected internal set; }
        public string Description { get; protected internal set; }
        public string Category { get; protected internal set; }
        public object DefaultValue { get; protected internal set; }
        public abstract Type SettingType { get; }

        public abstract object Get();
        /// <summary>
        /// Set calls this only after its read-only check passes.
        /// </summary>
        protected abstract void SetValue(object newVal);

        public void Set(object newVal)
        {
            // Only an explicit true blocks the write, so a setting with no ReadOnly attribute
            // (null) can still be written.
            if (ReadOnly != true) SetValue(newVal);
        }

        /// <summary>
        /// Reads the System.ComponentModel attributes among the given ones; the others are ignored.
        /// </summary>
        internal void SetFromAttributes(object[] attribs, BaseUnityPlugin pluginInstance)
        {
            PluginInstance = pluginInstance;
            // PluginInfo stays null when no plug-in instance is given.
            PluginInfo = pluginInstance?.Info.Metadata;
            // A null array counts as empty, and when an attribute type repeats, the later one
            // wins.
            foreach (var attrib in attribs ?? new object[0])
            {
                switch (attrib)
                {
                    case DisplayNameAttribute da: DispName = da.DisplayName; break;
                    case DescriptionAttribute de: Description = de.Description; break;
                    case CategoryAttribute ca: Category = ca.Category; break;
                    case BrowsableAttribute bro: Browsable = bro.Browsable; break;
                    case ReadOnlyAttribute ro: ReadOnly = ro.IsReadOnly; break;
                    case DefaultValueAttribute def: DefaultValue = def.Value; break;
                }
            }
        }
    }
    #endregion
}
