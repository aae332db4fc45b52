// Stand-in for BepInEx 6 (IL2CPP): the plugin attribute, base class, config file and log that
// src/ uses, and the loader, the host's part that starts the plugins.
using System.Globalization;
using System.Reflection;
using System.Text;
using BepInEx.Configuration;
using BepInEx.Logging;
using BepInEx.Unity.IL2CPP;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        /// <summary>
        /// This stub drops the Version argument and has no Version property; BepInEx's BepInPlugin
        /// keeps the version.
        /// </summary>
        public BepInPlugin(string GUID, string Name, string Version) => (this.GUID, this.Name) = (GUID, Name);
        public string GUID { get; }
        public string Name { get; }
    }

    /// <summary>Loads each plugin of an assembly into the game folder, as BepInEx does at start.</summary>
    public static class Loader
    {
        public static List<BasePlugin> Load(string gameDir, string assemblyPath)
        {
            var plugins = new List<BasePlugin>();
            foreach (var type in Assembly.LoadFrom(assemblyPath).GetTypes())
            {
                var info = type.GetCustomAttribute<BepInPlugin>();
                if (info == null || !type.IsSubclassOf(typeof(BasePlugin))) continue;
                var plugin = (BasePlugin)Activator.CreateInstance(type)!;
                plugin.Config = new ConfigFile(Path.Combine(gameDir, "BepInEx", "config", info.GUID + ".cfg"));
                plugin.Log = new ManualLogSource(info.Name);
                plugin.Load();
                plugins.Add(plugin);
            }
            return plugins;
        }
    }
}

namespace BepInEx.Unity.IL2CPP
{
    public abstract class BasePlugin
    {
        public ConfigFile Config { get; internal set; } = null!;
        public ManualLogSource Log { get; internal set; } = null!;
        public abstract void Load();
        public T AddComponent<T>() where T : MonoBehaviour => new GameObject(typeof(T).Name).AddComponent<T>();
    }
}

namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        public ManualLogSource(string sourceName) => SourceName = sourceName;
        public string SourceName { get; }
        /// <summary>
        /// This writes straight to the console; in BepInEx, ManualLogSource passes messages to the
        /// registered log listeners instead.
        /// </summary>
        public void LogInfo(object data) => Console.WriteLine($"[Info   :{SourceName}] {data}");
        public void LogWarning(object data) => Console.WriteLine($"[Warning:{SourceName}] {data}");
    }
}

namespace BepInEx.Configuration
{
    /// <summary>Settings in a UTF-8 file: [Section], ## description lines, Key = value. A value in the file wins.</summary>
    public class ConfigFile
    {
        readonly string _path;
        readonly Dictionary<string, string> _read = new();
        readonly List<ConfigEntryBase> _entries = new();

        public ConfigFile(string configPath)
        {
            _path = configPath;
            if (!File.Exists(configPath)) return;
            var section = "";
            foreach (var raw in File.ReadAllLines(configPath))
            {
                var line = raw.Trim();
                var eq = line.IndexOf('=');
                if (line.StartsWith('[') && line.EndsWith(']')) section = line[1..^1];
                else if (eq > 0 && !line.StartsWith('#')) _read[section + "." + line[..eq].Trim()] = line[(eq + 1)..].Trim();
            }
        }

        public ConfigEntryBase this[string section, string key] =>
            _entries.Find(e => e.Section == section && e.Key == key) ?? throw new KeyNotFoundException($"no setting {section}.{key}");

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
            => Bind(section, key, defaultValue, new ConfigDescription(description));

        /// <summary>
        /// Binding the same section and key twice adds a second entry here; BepInEx returns the
        /// entry already bound.
        /// </summary>
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription)
        {
            var entry = new ConfigEntry<T>(this, section, key, defaultValue, configDescription);
            _entries.Add(entry);
            // Setting a value read from the file saves it; else save here, so the file lists the new setting.
            if (_read.TryGetValue(section + "." + key, out var text)) entry.SetSerializedValue(text);
            else Save();
            return entry;
        }

        /// <summary>
        /// Only the description and the key/value lines are written; BepInEx's Save also writes a
        /// header and comments on each setting's type and default value.
        /// </summary>
        public void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(_path)!);
            var text = new StringBuilder();
            foreach (var section in _entries.GroupBy(e => e.Section))
            {
                text.Append($"[{section.Key}]\n\n");
                foreach (var e in section)
                    text.Append($"## {e.Description.Description.Replace("\n", "\n## ")}\n{e.Key} = {e.GetSerializedValue()}\n\n");
            }
            File.WriteAllText(_path, text.ToString());
        }
    }

    public class ConfigDescription
    {
        public ConfigDescription(string description, AcceptableValueBase? acceptableValues = null)
            => (Description, AcceptableValues) = (description, acceptableValues);
        public string Description { get; }
        public AcceptableValueBase? AcceptableValues { get; }
    }

    public abstract class AcceptableValueBase
    {
        public abstract object Clamp(object value);
    }

    public class AcceptableValueRange<T> : AcceptableValueBase where T : IComparable
    {
        /// <summary>
        /// This stub has no check that minValue is below maxValue, unlike BepInEx, which throws.
        /// </summary>
        public AcceptableValueRange(T minValue, T maxValue) => (MinValue, MaxValue) = (minValue, maxValue);
        public T MinValue { get; }
        public T MaxValue { get; }
        public override object Clamp(object value)
            => MinValue.CompareTo(value) > 0 ? MinValue : MaxValue.CompareTo(value) < 0 ? MaxValue : value;
    }

    public abstract class ConfigEntryBase
    {
        protected ConfigEntryBase(ConfigFile file, string section, string key, ConfigDescription description)
            => (ConfigFile, Section, Key, Description) = (file, section, key, description);
        public ConfigFile ConfigFile { get; }
        public string Section { get; }
        public string Key { get; }
        public ConfigDescription Description { get; }
        public abstract object BoxedValue { get; set; }
        public string GetSerializedValue() => Convert.ToString(BoxedValue, CultureInfo.InvariantCulture)!;
        public void SetSerializedValue(string value)
            => BoxedValue = Convert.ChangeType(value, BoxedValue.GetType(), CultureInfo.InvariantCulture);
    }

    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        T _value;
        internal ConfigEntry(ConfigFile file, string section, string key, T defaultValue, ConfigDescription description)
            : base(file, section, key, description) => _value = defaultValue;

        /// <summary>Setting it clamps it to the range, if any, and saves the file.</summary>
        public T Value
        {
            get => _value;
            set
            {
                _value = (T)(Description.AcceptableValues?.Clamp(value!) ?? value!);
                ConfigFile.Save();
            }
        }

        public override object BoxedValue { get => _value!; set => Value = (T)value; }
    }
}
