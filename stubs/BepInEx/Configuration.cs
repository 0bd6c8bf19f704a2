// Stand-in for BepInEx.Configuration: ConfigFile with its .cfg file, entries, descriptions, acceptable values,
// KeyboardShortcut and TomlTypeConverter.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine;

namespace BepInEx.Configuration
{
    public sealed class ConfigDefinition : IEquatable<ConfigDefinition>
    {
        /// <summary>
        /// Section and key are kept as given; BepInEx rejects ones that hold characters such as
        /// '=', '[', ']' or a line break, or that start or end with spaces, but this stub lets them
        /// through into the file.
        /// </summary>
        public ConfigDefinition(string section, string key) { Section = section; Key = key; }
        public string Section { get; }
        public string Key { get; }
        public bool Equals(ConfigDefinition other) => other != null && Section == other.Section && Key == other.Key;
        public override bool Equals(object obj) => Equals(obj as ConfigDefinition);
        public override int GetHashCode() => (Section ?? "").GetHashCode() * 397 ^ (Key ?? "").GetHashCode();
        public override string ToString() => Section + "." + Key;
    }

    public class ConfigDescription
    {
        public ConfigDescription(string description, AcceptableValueBase acceptableValues = null, params object[] tags)
        {
            Description = description ?? ""; AcceptableValues = acceptableValues; Tags = tags ?? new object[0];
        }
        public string Description { get; }
        public AcceptableValueBase AcceptableValues { get; }
        public object[] Tags { get; }
        public static ConfigDescription Empty { get; } = new ConfigDescription("");
    }

    public abstract class AcceptableValueBase
    {
        protected AcceptableValueBase(Type valueType) { ValueType = valueType; }
        public Type ValueType { get; }
        public abstract object Clamp(object value);
        public abstract bool IsValid(object value);
        public abstract string ToDescriptionString();
    }

    public class AcceptableValueRange<T> : AcceptableValueBase where T : IComparable
    {
        public AcceptableValueRange(T minValue, T maxValue) : base(typeof(T))
        {
            if (minValue.CompareTo(maxValue) >= 0) throw new ArgumentException("minValue must be lower than maxValue");
            MinValue = minValue; MaxValue = maxValue;
        }
        public virtual T MinValue { get; }
        public virtual T MaxValue { get; }
        public override object Clamp(object value) =>
            MinValue.CompareTo(value) > 0 ? MinValue : MaxValue.CompareTo(value) < 0 ? MaxValue : value;
        public override bool IsValid(object value) => MinValue.CompareTo(value) <= 0 && MaxValue.CompareTo(value) >= 0;
        public override string ToDescriptionString() => "# Acceptable value range: From " + MinValue + " to " + MaxValue;
    }

    public class AcceptableValueList<T> : AcceptableValueBase where T : IEquatable<T>
    {
        public AcceptableValueList(params T[] acceptableValues) : base(typeof(T))
        {
            if (acceptableValues == null || acceptableValues.Length == 0) throw new ArgumentException("At least one acceptable value is needed");
            AcceptableValues = acceptableValues;
        }
        public virtual T[] AcceptableValues { get; }
        public override object Clamp(object value) => IsValid(value) ? value : AcceptableValues[0];
        public override bool IsValid(object value) => value is T v && AcceptableValues.Any(x => x.Equals(v));
        public override string ToDescriptionString() => "# Acceptable values: " + string.Join(", ", AcceptableValues.Select(x => x.ToString()).ToArray());
    }

    public abstract class ConfigEntryBase
    {
        protected internal ConfigEntryBase(ConfigFile configFile, ConfigDefinition definition, Type settingType, object defaultValue, ConfigDescription configDescription)
        {
            ConfigFile = configFile; Definition = definition; SettingType = settingType; DefaultValue = defaultValue;
            // Nothing checks that the acceptable values are for the setting's type, a check that
            // BepInEx makes here by throwing an ArgumentException.
            Description = configDescription ?? ConfigDescription.Empty;
        }
        public ConfigFile ConfigFile { get; }
        public ConfigDefinition Definition { get; }
        public ConfigDescription Description { get; }
        public Type SettingType { get; }
        public object DefaultValue { get; }
        public abstract object BoxedValue { get; set; }
        public event EventHandler SettingChanged;
        public string GetSerializedValue() => TomlTypeConverter.ConvertToString(BoxedValue, SettingType);
        /// <summary>A value that does not parse is logged and leaves the setting as it was.</summary>
        public void SetSerializedValue(string value)
        {
            try { BoxedValue = TomlTypeConverter.ConvertToValue(value, SettingType); }
            catch (Exception e) { Console.WriteLine("[Warning:   BepInEx] Config value of setting \"" + Definition + "\" could not be parsed and will be ignored. Reason: " + e.Message + "; Value: " + value); }
        }
        protected T ClampValue<T>(T value) => Description.AcceptableValues != null ? (T)Description.AcceptableValues.Clamp(value) : value;
        protected void OnSettingChanged(object sender)
        {
            SettingChanged?.Invoke(sender, EventArgs.Empty);
            ConfigFile.OnSettingChanged(sender, this);
            if (ConfigFile.SaveOnConfigSet) ConfigFile.Save();
        }
    }

    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        private T _value;
        internal ConfigEntry(ConfigFile configFile, ConfigDefinition definition, T defaultValue, ConfigDescription configDescription)
            : base(configFile, definition, typeof(T), defaultValue, configDescription) { _value = ClampValue(defaultValue); }
        public T Value
        {
            get => _value;
            set
            {
                value = ClampValue(value);
                if (Equals(_value, value)) return;
                _value = value;
                OnSettingChanged(this);
            }
        }
        public override object BoxedValue { get => Value; set => Value = (T)value; }
    }

    public sealed class SettingChangedEventArgs : EventArgs
    {
        public SettingChangedEventArgs(ConfigEntryBase changedSetting) { ChangedSetting = changedSetting; }
        public ConfigEntryBase ChangedSetting { get; }
    }

    /// <summary>Settings of one .cfg file: read when created, written on every bind and change.</summary>
    public class ConfigFile : IEnumerable<KeyValuePair<ConfigDefinition, ConfigEntryBase>>
    {
        private readonly Dictionary<ConfigDefinition, ConfigEntryBase> _entries = new Dictionary<ConfigDefinition, ConfigEntryBase>();
        private readonly Dictionary<ConfigDefinition, string> _orphans = new Dictionary<ConfigDefinition, string>();
        private readonly BepInPlugin _owner;
        public ConfigFile(string configPath, bool saveOnInit, BepInPlugin ownerMetadata)
        {
            ConfigFilePath = Path.GetFullPath(configPath);
            _owner = ownerMetadata;
            if (File.Exists(ConfigFilePath)) Reload();
            else if (saveOnInit) Save();
        }
        public string ConfigFilePath { get; }
        public IEnumerator<KeyValuePair<ConfigDefinition, ConfigEntryBase>> GetEnumerator() => _entries.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
        public bool SaveOnConfigSet { get; set; } = true;
        /// <summary>Raised after any entry of this file changed.</summary>
        public event EventHandler<SettingChangedEventArgs> SettingChanged;
        internal void OnSettingChanged(object sender, ConfigEntryBase changedEntry) => SettingChanged?.Invoke(sender, new SettingChangedEventArgs(changedEntry));

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description) =>
            Bind(new ConfigDefinition(section, key), defaultValue, new ConfigDescription(description));
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription = null) =>
            Bind(new ConfigDefinition(section, key), defaultValue, configDescription);
        public ConfigEntry<T> Bind<T>(ConfigDefinition configDefinition, T defaultValue, ConfigDescription configDescription = null)
        {
            if (!TomlTypeConverter.CanConvert(typeof(T))) throw new ArgumentException("Type " + typeof(T) + " is not supported by the config system.");
            if (_entries.TryGetValue(configDefinition, out var existing)) return (ConfigEntry<T>)existing;
            var entry = new ConfigEntry<T>(this, configDefinition, defaultValue, configDescription);
            _entries[configDefinition] = entry;
            if (_orphans.TryGetValue(configDefinition, out string stored)) { entry.SetSerializedValue(stored); _orphans.Remove(configDefinition); }
            if (SaveOnConfigSet) Save();
            return entry;
        }

        /// <summary>Reads "[Section]" and "Key = Value" lines; values of unbound keys wait for their Bind.</summary>
        public void Reload()
        {
            // Unlike BepInEx, this stub does not clear stored values of unbound keys before
            // reading and raises no reload event, so a key deleted from the file keeps the value
            // read earlier until it is bound.
            string section = "";
            foreach (string raw in File.ReadAllLines(ConfigFilePath))
            {
                string line = raw.Trim();
                if (line.StartsWith("#")) continue;
                if (line.StartsWith("[") && line.EndsWith("]")) { section = line.Substring(1, line.Length - 2); continue; }
                int split = line.IndexOf('=');
                if (split < 0) continue;
                var definition = new ConfigDefinition(section, line.Substring(0, split).Trim());
                string value = line.Substring(split + 1).Trim();
                if (_entries.TryGetValue(definition, out var entry)) entry.SetSerializedValue(value);
                else _orphans[definition] = value;
            }
        }

        public void Save()
        {
            var text = new StringBuilder();
            if (_owner != null) text.AppendLine("## Settings file was created by plugin " + _owner.Name + " v" + _owner.Version).AppendLine("## Plugin GUID: " + _owner.GUID).AppendLine();
            var all = _entries.Select(e => new { e.Key, Entry = e.Value, Value = e.Value.GetSerializedValue() })
                .Concat(_orphans.Select(o => new { o.Key, Entry = (ConfigEntryBase)null, o.Value }));
            foreach (var section in all.GroupBy(x => x.Key.Section).OrderBy(g => g.Key, StringComparer.Ordinal))
            {
                text.AppendLine("[" + section.Key + "]").AppendLine();
                foreach (var item in section.OrderBy(x => x.Key.Key, StringComparer.Ordinal))
                {
                    if (item.Entry != null)
                    {
                        if (item.Entry.Description.Description.Length > 0) text.AppendLine("## " + item.Entry.Description.Description.Replace("\n", "\n## "));
                        text.AppendLine("# Setting type: " + item.Entry.SettingType.Name)
                            .AppendLine("# Default value: " + TomlTypeConverter.ConvertToString(item.Entry.DefaultValue, item.Entry.SettingType));
                        // Only explicit acceptable values are described; when none are given,
                        // BepInEx also lists an enum setting's names here, but this stub writes no
                        // such line.
                        if (item.Entry.Description.AcceptableValues != null) text.AppendLine(item.Entry.Description.AcceptableValues.ToDescriptionString());
                    }
                    text.AppendLine(item.Key.Key + " = " + item.Value).AppendLine();
                }
            }
            Directory.CreateDirectory(Path.GetDirectoryName(ConfigFilePath));
            File.WriteAllText(ConfigFilePath, text.ToString(), new UTF8Encoding(false));
        }
    }

    /// <summary>A main key and the modifier keys held with it.</summary>
    public struct KeyboardShortcut
    {
        private static readonly KeyCode[] ModifierKeys = { KeyCode.LeftShift, KeyCode.RightShift, KeyCode.LeftControl, KeyCode.RightControl, KeyCode.LeftAlt, KeyCode.RightAlt, KeyCode.LeftCommand, KeyCode.RightCommand };
        private readonly KeyCode[] _modifiers;
        public static readonly KeyboardShortcut Empty = new KeyboardShortcut(KeyCode.None);
        public KeyboardShortcut(KeyCode mainKey, params KeyCode[] modifiers)
        {
            MainKey = mainKey;
            _modifiers = (modifiers ?? new KeyCode[0]).Where(k => k != mainKey && k != KeyCode.None).Distinct().ToArray();
        }
        public KeyCode MainKey { get; }
        public IEnumerable<KeyCode> Modifiers => _modifiers ?? new KeyCode[0];
        /// <summary>The main key went down this frame with exactly its modifiers held.</summary>
        public bool IsDown() => MainKey != KeyCode.None && Input.GetKeyDown(MainKey) && ModifiersHeld();
        private bool ModifiersHeld()
        {
            var wanted = Modifiers.ToArray();
            var main = MainKey;
            return wanted.All(Input.GetKey) && ModifierKeys.Where(k => k != main && !wanted.Contains(k)).All(k => !Input.GetKey(k));
        }
        public string Serialize() => MainKey == KeyCode.None ? "" : string.Join(" + ", new[] { MainKey }.Concat(Modifiers).Select(k => k.ToString()).ToArray());
        public static KeyboardShortcut Deserialize(string str)
        {
            // A key name that does not parse throws here, so SetSerializedValue logs the error and
            // keeps the old shortcut; BepInEx catches the error inside Deserialize, logs it and
            // returns Empty.
            var keys = (str ?? "").Split(new[] { '+', ',', ';', '|' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(k => (KeyCode)Enum.Parse(typeof(KeyCode), k.Trim(), true)).ToArray();
            return keys.Length == 0 ? Empty : new KeyboardShortcut(keys[0], keys.Skip(1).ToArray());
        }
    }

    /// <summary>Text forms of setting values in the .cfg file.</summary>
    public static class TomlTypeConverter
    {
        private static readonly Regex Field = new Regex("\"(?<name>[xyz])\"\\s*:\\s*(?<value>[-+0-9.eE]+)");
        /// <summary>
        /// The accepted types are fixed here: Vector4 and Quaternion are refused, though BepInEx
        /// converts them for Unity, and no converter can be added, as the library's AddConverter
        /// allows.
        /// </summary>
        public static bool CanConvert(Type type) =>
            type == typeof(string) || type == typeof(bool) || type.IsEnum || type == typeof(KeyboardShortcut) || type == typeof(Color)
            || type == typeof(Vector2) || type == typeof(Vector3) || (type.IsPrimitive && type != typeof(IntPtr) && type != typeof(UIntPtr)) || type == typeof(decimal);
        public static string ConvertToString(object value, Type valueType)
        {
            switch (value)
            {
                case null: return "";
                case string s: return s.Replace("\\", "\\\\").Replace("\n", "\\n").Replace("\r", "\\r").Replace("\t", "\\t").Replace("\"", "\\\"");
                case bool b: return b ? "true" : "false";
                case KeyboardShortcut k: return k.Serialize();
                case Color c: return ColorUtility.ToHtmlStringRGBA(c);
                case Vector2 v: return Invariant("{{\"x\":{0},\"y\":{1}}}", v.x, v.y);
                case Vector3 v: return Invariant("{{\"x\":{0},\"y\":{1},\"z\":{2}}}", v.x, v.y, v.z);
                case Enum e: return e.ToString();
                case IConvertible c: return c.ToString(CultureInfo.InvariantCulture);
            }
            throw new InvalidOperationException("Cannot convert from type " + valueType);
        }
        public static object ConvertToValue(string value, Type valueType)
        {
            if (valueType == typeof(string)) return Regex.Unescape(value ?? "");
            if (valueType == typeof(bool)) return bool.Parse(value);
            if (valueType.IsEnum) return Enum.Parse(valueType, value, true);
            if (valueType == typeof(KeyboardShortcut)) return KeyboardShortcut.Deserialize(value);
            if (valueType == typeof(Color))
                return ColorUtility.TryParseHtmlString("#" + value.Trim('"', '#', ' '), out var color) ? color : throw new FormatException("Invalid colour: " + value);
            if (valueType == typeof(Vector2) || valueType == typeof(Vector3))
            {
                var parts = Field.Matches(value ?? "").Cast<Match>().ToDictionary(m => m.Groups["name"].Value, m => float.Parse(m.Groups["value"].Value, CultureInfo.InvariantCulture));
                if (!parts.ContainsKey("x") || !parts.ContainsKey("y")) throw new FormatException("Invalid vector: " + value);
                parts.TryGetValue("z", out float z);
                return valueType == typeof(Vector2) ? (object)new Vector2(parts["x"], parts["y"]) : new Vector3(parts["x"], parts["y"], z);
            }
            return Convert.ChangeType(value, valueType, CultureInfo.InvariantCulture);
        }
        private static string Invariant(string format, params object[] args) => string.Format(CultureInfo.InvariantCulture, format, args);
    }
}
