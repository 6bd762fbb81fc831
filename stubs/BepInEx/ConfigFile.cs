// Stand-in for the BepInEx loader's settings: a config file of [Section] and "Key = value" lines
// that Bind reads and writes back with each setting's description, and values kept within their
// acceptable range.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;

namespace BepInEx.Configuration
{
    public class ConfigFile
    {
        private readonly string m_path;
        private readonly Dictionary<string, string> m_read = new Dictionary<string, string>();
        private readonly List<ConfigEntryBase> m_entries = new List<ConfigEntryBase>();

        public ConfigFile(string configPath)
        {
            m_path = configPath;
            if (!File.Exists(configPath)) return;
            string section = "";
            foreach (string raw in File.ReadAllLines(configPath))
            {
                string line = raw.Trim();
                int eq = line.IndexOf('=');
                if (line.StartsWith("[") && line.EndsWith("]")) section = line.Substring(1, line.Length - 2);
                else if (!line.StartsWith("#") && eq > 0) m_read[section + "." + line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim();
            }
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
            => Bind(section, key, defaultValue, new ConfigDescription(description));

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription = null)
        {
            var entry = new ConfigEntry<T>(this, section, key, defaultValue, configDescription ?? new ConfigDescription(""));
            if (m_read.TryGetValue(section + "." + key, out string text)) entry.SetSerializedValue(text);
            // Binding the same section and key again adds a second entry here, so Save writes that
            // key twice. BepInEx instead hands back the entry already bound.
            m_entries.Add(entry);
            Save();
            return entry;
        }

        internal void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(m_path)));
            var lines = new List<string>();
            foreach (IGrouping<string, ConfigEntryBase> section in m_entries.GroupBy(e => e.Section))
            {
                lines.Add("[" + section.Key + "]");
                foreach (ConfigEntryBase entry in section)
                {
                    lines.Add("");
                    lines.AddRange(entry.Description.Description.Split('\n').Select(l => "## " + l));
                    lines.Add("# Default value: " + entry.Serialize(entry.DefaultValue));
                    if (entry.Description.AcceptableValues != null)
                        lines.Add("# Acceptable value range: " + entry.Description.AcceptableValues.ToDescriptionString());
                    lines.Add(entry.Key + " = " + entry.Serialize(entry.BoxedValue));
                }
                lines.Add("");
            }
            File.WriteAllLines(m_path, lines);
        }
    }

    public abstract class ConfigEntryBase
    {
        protected ConfigEntryBase(ConfigFile file, string section, string key, object defaultValue, ConfigDescription description)
        {
            ConfigFile = file;
            Section = section;
            Key = key;
            DefaultValue = defaultValue;
            Description = description;
        }

        public ConfigFile ConfigFile { get; }
        public string Section { get; }
        public string Key { get; }
        public object DefaultValue { get; }
        public ConfigDescription Description { get; }
        public abstract object BoxedValue { get; }

        internal string Serialize(object value) => Convert.ToString(value, CultureInfo.InvariantCulture);
        internal abstract void SetSerializedValue(string text);
    }

    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        private T m_value;

        internal ConfigEntry(ConfigFile file, string section, string key, T defaultValue, ConfigDescription description)
            : base(file, section, key, defaultValue, description) => m_value = Clamp(defaultValue);

        // A value outside the acceptable range is clamped into it.
        public T Value
        {
            get => m_value;
            set
            {
                m_value = Clamp(value);
                ConfigFile.Save();
            }
        }

        public override object BoxedValue => m_value;

        // Text that doesn't read as the setting's type leaves the value as it was.
        internal override void SetSerializedValue(string text)
        {
            // Only format and not-supported errors are swallowed here, and silently. BepInEx
            // catches any failure to parse the text and logs a warning.
            try { m_value = Clamp((T)TypeDescriptor.GetConverter(typeof(T)).ConvertFromString(null, CultureInfo.InvariantCulture, text)); }
            catch (Exception e) when (e is FormatException || e.InnerException is FormatException || e is NotSupportedException) { }
        }

        private T Clamp(T value) => Description.AcceptableValues == null ? value : (T)Description.AcceptableValues.Clamp(value);
    }

    public class ConfigDescription
    {
        public ConfigDescription(string description, AcceptableValueBase acceptableValues = null)
        {
            Description = description;
            AcceptableValues = acceptableValues;
        }

        public string Description { get; }
        public AcceptableValueBase AcceptableValues { get; }
    }

    public abstract class AcceptableValueBase
    {
        public abstract object Clamp(object value);
        public abstract string ToDescriptionString();
    }

    public class AcceptableValueRange<T> : AcceptableValueBase where T : IComparable
    {
        public AcceptableValueRange(T minValue, T maxValue)
        {
            MinValue = minValue;
            MaxValue = maxValue;
        }

        public T MinValue { get; }
        public T MaxValue { get; }

        public override object Clamp(object value)
        {
            var v = (T)value;
            return v.CompareTo(MinValue) < 0 ? MinValue : v.CompareTo(MaxValue) > 0 ? MaxValue : v;
        }

        public override string ToDescriptionString() => FormattableString.Invariant($"From {MinValue} to {MaxValue}");
    }
}
