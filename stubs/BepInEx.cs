// Stand-in for BepInEx, the plugin loader that hosts this plugin. It is not BepInEx: it holds only
// what src/ calls and what the host needs to start a plugin (a logger on standard output, a config
// file on disk, the list of loaded plugins).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using BepInEx.Configuration;
using BepInEx.Logging;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public string GUID { get; }
        public string Name { get; }
        public string Version { get; }

        public BepInPlugin(string GUID, string Name, string Version)
        {
            this.GUID = GUID;
            this.Name = Name;
            this.Version = Version;
        }
    }

    /// <summary>Folders the loader uses. The host sets the config folder before loading plugins.</summary>
    public static class Paths
    {
        public static string ConfigPath { get; set; } = Path.Combine("BepInEx", "config");
    }

    public class PluginInfo
    {
        public BepInPlugin Metadata { get; set; }
        public BaseUnityPlugin Instance { get; set; }
        public string Location { get; set; }
    }

    public abstract class BaseUnityPlugin : UnityEngine.MonoBehaviour
    {
        protected ManualLogSource Logger { get; }
        public ConfigFile Config { get; }

        protected BaseUnityPlugin()
        {
            var meta = (BepInPlugin)Attribute.GetCustomAttribute(GetType(), typeof(BepInPlugin));
            if (meta == null) throw new InvalidOperationException($"{GetType().FullName} has no [BepInPlugin] attribute.");
            Logger = new ManualLogSource(meta.Name);
            Config = new ConfigFile(Path.Combine(Paths.ConfigPath, meta.GUID + ".cfg"), meta);
        }
    }
}

namespace BepInEx.Bootstrap
{
    public static class Chainloader
    {
        public static Dictionary<string, PluginInfo> PluginInfos { get; } = new Dictionary<string, PluginInfo>();
    }
}

namespace BepInEx.Logging
{
    public enum LogLevel { Error, Warning, Info }

    /// <summary>Writes each line to standard output as "[Level:Source] text".</summary>
    public class ManualLogSource
    {
        public string SourceName { get; }

        public ManualLogSource(string sourceName) => SourceName = sourceName;

        /// <summary>
        /// Writes straight to standard output, whereas a BepInEx log source passes each message to
        /// the registered log listeners.
        /// </summary>
        public void Log(LogLevel level, object data) => Console.Out.WriteLine($"[{level}:{SourceName}] {data}");
        public void LogError(object data) => Log(LogLevel.Error, data);
        public void LogWarning(object data) => Log(LogLevel.Warning, data);
        public void LogInfo(object data) => Log(LogLevel.Info, data);
    }
}

namespace BepInEx.Configuration
{
    public abstract class AcceptableValueBase
    {
        public abstract object Clamp(object value);
        public abstract string ToDescriptionString();
    }

    public class AcceptableValueRange<T> : AcceptableValueBase where T : IComparable
    {
        public T MinValue { get; }
        public T MaxValue { get; }

        public AcceptableValueRange(T minValue, T maxValue)
        {
            if (maxValue.CompareTo(minValue) < 0) throw new ArgumentException("maxValue is below minValue");
            MinValue = minValue;
            MaxValue = maxValue;
        }

        public override object Clamp(object value)
        {
            var v = (T)value;
            if (v.CompareTo(MinValue) < 0) return MinValue;
            if (v.CompareTo(MaxValue) > 0) return MaxValue;
            return v;
        }

        public override string ToDescriptionString() =>
            $"# Acceptable value range: From {ConfigFile.Write(MinValue)} to {ConfigFile.Write(MaxValue)}";
    }

    public class ConfigDescription
    {
        public string Description { get; }
        public AcceptableValueBase AcceptableValues { get; }
        public object[] Tags { get; }

        public ConfigDescription(string description, AcceptableValueBase acceptableValues = null, params object[] tags)
        {
            Description = description ?? "";
            AcceptableValues = acceptableValues;
            Tags = tags ?? new object[0];
        }
    }

    public abstract class ConfigEntryBase
    {
        public string Section { get; }
        public string Key { get; }
        public ConfigDescription Description { get; }
        public abstract object BoxedValue { get; }
        public abstract object BoxedDefault { get; }

        protected ConfigEntryBase(string section, string key, ConfigDescription description)
        {
            Section = section;
            Key = key;
            Description = description;
        }
    }

    public class ConfigEntry<T> : ConfigEntryBase
    {
        private T _value;
        public T DefaultValue { get; }

        public T Value
        {
            get => _value;
            // Clamps the value but raises no SettingChanged event, which the BepInEx ConfigEntry
            // raises whenever its value changes.
            set => _value = Description.AcceptableValues != null ? (T)Description.AcceptableValues.Clamp(value) : value;
        }

        public override object BoxedValue => _value;
        public override object BoxedDefault => DefaultValue;

        internal ConfigEntry(string section, string key, T defaultValue, ConfigDescription description)
            : base(section, key, description)
        {
            DefaultValue = defaultValue;
            Value = defaultValue;
        }
    }

    /// <summary>
    /// One plugin's settings file. Values saved in the file are read when it is opened; every Bind
    /// takes the saved value (parsed and clamped) or the default, then writes the whole file again.
    /// </summary>
    public class ConfigFile
    {
        private readonly BepInPlugin _owner;
        private readonly Dictionary<(string section, string key), string> _saved = new Dictionary<(string, string), string>();
        private readonly List<ConfigEntryBase> _entries = new List<ConfigEntryBase>();

        public string ConfigFilePath { get; }

        public ConfigFile(string configPath, BepInPlugin owner)
        {
            ConfigFilePath = configPath;
            _owner = owner;
            if (File.Exists(configPath)) Read(File.ReadAllLines(configPath));
        }

        private void Read(string[] lines)
        {
            string section = "";
            foreach (string raw in lines)
            {
                string line = raw.Trim();
                if (line.Length == 0 || line.StartsWith("#")) continue;
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    section = line.Substring(1, line.Length - 2);
                    continue;
                }
                int eq = line.IndexOf('=');
                if (eq < 0) continue;
                _saved[(section, line.Substring(0, eq).Trim())] = line.Substring(eq + 1).Trim();
            }
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description) =>
            Bind(section, key, defaultValue, new ConfigDescription(description));

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription = null)
        {
            var existing = _entries.FirstOrDefault(e => e.Section == section && e.Key == key);
            if (existing != null) return (ConfigEntry<T>)existing;

            var entry = new ConfigEntry<T>(section, key, defaultValue, configDescription ?? new ConfigDescription(""));
            if (_saved.TryGetValue((section, key), out string text) && TryParse(text, out T parsed))
                entry.Value = parsed;
            _entries.Add(entry);
            Save();
            return entry;
        }

        private static bool TryParse<T>(string text, out T value)
        {
            value = default;
            try
            {
                Type t = typeof(T);
                object parsed;
                // Only string, bool, int, float and enums are read back here; BepInEx's type
                // converter also handles other types, such as double and long.
                if (t == typeof(string)) parsed = text;
                else if (t == typeof(bool)) parsed = bool.Parse(text);
                else if (t == typeof(int)) parsed = int.Parse(text, CultureInfo.InvariantCulture);
                else if (t == typeof(float)) parsed = float.Parse(text, NumberStyles.Float, CultureInfo.InvariantCulture);
                else if (t.IsEnum) parsed = Enum.Parse(t, text, true);
                else return false;
                value = (T)parsed;
                return true;
            }
            catch (Exception e) when (e is FormatException || e is OverflowException || e is ArgumentException)
            {
                return false;
            }
        }

        internal static string Write(object value) =>
            value is IFormattable f ? f.ToString(null, CultureInfo.InvariantCulture) : value?.ToString() ?? "";

        public void Save()
        {
            var sb = new StringBuilder();
            sb.AppendLine($"## Settings of {_owner.Name} {_owner.Version}");
            sb.AppendLine($"## Plugin GUID: {_owner.GUID}");
            // Only bound entries are written, so saved keys that no Bind asked for are dropped
            // from the file; BepInEx keeps such orphaned entries and writes them back.
            foreach (var group in _entries.GroupBy(e => e.Section))
            {
                sb.AppendLine().AppendLine($"[{group.Key}]");
                foreach (ConfigEntryBase e in group)
                {
                    sb.AppendLine();
                    foreach (string d in e.Description.Description.Split('\n')) sb.AppendLine("## " + d.TrimEnd());
                    sb.AppendLine($"# Setting type: {e.BoxedDefault.GetType().Name}");
                    sb.AppendLine($"# Default value: {Write(e.BoxedDefault)}");
                    if (e.BoxedDefault is Enum) sb.AppendLine("# Acceptable values: " + string.Join(", ", Enum.GetNames(e.BoxedDefault.GetType())));
                    if (e.Description.AcceptableValues != null) sb.AppendLine(e.Description.AcceptableValues.ToDescriptionString());
                    sb.AppendLine($"{e.Key} = {Write(e.BoxedValue)}");
                }
            }
            string dir = Path.GetDirectoryName(ConfigFilePath);
            if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);
            File.WriteAllText(ConfigFilePath, sb.ToString(), new UTF8Encoding(false));
        }
    }
}
