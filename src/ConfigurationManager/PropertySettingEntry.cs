/*
 * Wraps one reflected property of an object as a setting entry: the constructor reads its
 * attributes and accessor flags, and Get and SetValue read and write the property on the stored
 * instance.
 */
using System;
using System.Reflection;

namespace ConfigurationManager
{
    #region Setting entry classes

    internal class PropertySettingEntry : SettingEntryBase
    {
        private Type _settingType;

        public PropertySettingEntry(object instance, PropertyInfo settingProp, BepInEx.BaseUnityPlugin pluginInstance)
        {
            SetFromAttributes(settingProp.GetCustomAttributes(false), pluginInstance);

            // A property with no setter is forced ReadOnly below, and an unreadable one is never
            // browsable, whatever the attributes said.
            IsGetterOnly = settingProp.CanRead && !settingProp.CanWrite;
            if (!Browsable.HasValue)
                Browsable = settingProp.CanRead;
            else if (!settingProp.CanRead)
                Browsable = false;

            if (!settingProp.CanWrite)
                ReadOnly = true;

            Property = settingProp;
            Instance = instance;
        }

        public object Instance { get; internal set; }
        public PropertyInfo Property { get; internal set; }

        public override string DispName
        {
            get
            {
                // Falls back to the property's own name when the attributes gave no display name.
                if (!string.IsNullOrEmpty(base.DispName)) return base.DispName;
                return Property.Name;
            }

            protected internal set { base.DispName = value; }
        }

        /// <summary>
        /// The property type is cached on first use.
        /// </summary>
        public override Type SettingType => _settingType ?? (_settingType = Property.PropertyType);

        public override object Get()
        {
            return Property.GetValue(Instance, null);
        }
        protected override void SetValue(object newVal)
        {
            Property.SetValue(Instance, newVal, null);
        }
    }
    #endregion
}
