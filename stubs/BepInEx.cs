// A small working replacement for the BepInEx mod loader's plug-in base, config file and logger.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin(string GUID, string Name, string Version) : Attribute
    {
        public string GUID { get; } = GUID;
        public string Name { get; } = Name;
        public string Version { get; } = Version;
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected ManualLogSource Logger { get; }
        protected ConfigFile Config { get; }

        protected BaseUnityPlugin()
        {
            var info = GetType().GetCustomAttribute<BepInPlugin>();
            Logger = new ManualLogSource(info.Name);
            // The path is relative to the working directory here; BepInEx uses its own absolute
            // config folder under the game.
            Config = new ConfigFile(Path.Combine("BepInEx", "config", info.GUID + ".cfg"));
        }
    }
}

namespace BepInEx.Logging
{
    public class ManualLogSource(string sourceName)
    {
        public void LogInfo(object data) => Log("Info", data);
        public void LogWarning(object data) => Log("Warning", data);
        public void LogError(object data) => Log("Error", data);
        /// <summary>
        /// Writes straight to standard output; BepInEx passes messages to its log listeners
        /// instead.
        /// </summary>
        private void Log(string level, object data) => Console.WriteLine($"[{level}: {sourceName}] {data}");
    }
}

namespace BepInEx.Configuration
{
    public record ConfigDefinition(string Section, string Key);

    public abstract class ConfigEntryBase(ConfigDefinition definition, object defaultValue, string description)
    {
        public ConfigDefinition Definition { get; } = definition;
        public object DefaultValue { get; } = defaultValue;
        public string Description { get; } = description;
        public abstract object BoxedValue { get; set; }
    }

    public class ConfigEntry<T>(ConfigFile file, ConfigDefinition definition, T defaultValue, T value, string description)
        : ConfigEntryBase(definition, defaultValue, description)
    {
        private T value = value;

        public T Value
        {
            get => value;
            set
            {
                // Saves on every set, even of an equal value, with no SettingChanged event;
                // BepInEx skips equal values and raises one.
                this.value = value;
                if (file.SaveOnConfigSet) file.Save();
            }
        }

        public override object BoxedValue { get => Value; set => Value = (T)value; }
    }

    /// <summary>An .cfg file of [Section] headers, # comments and Key = value lines.</summary>
    public class ConfigFile
    {
        private readonly string path;
        private readonly Dictionary<ConfigDefinition, string> inFile = new();
        private readonly Dictionary<ConfigDefinition, ConfigEntryBase> entries = new();

        public bool SaveOnConfigSet { get; set; } = true;
        public ICollection<ConfigDefinition> Keys => entries.Keys;
        public ConfigEntryBase this[ConfigDefinition key] => entries[key];

        public ConfigFile(string path)
        {
            this.path = path;
            if (!File.Exists(path)) return;
            string section = "";
            foreach (var line in File.ReadAllLines(path).Select(l => l.Trim()))
            {
                if (line.StartsWith('[') && line.EndsWith(']')) section = line[1..^1];
                else if (!line.StartsWith('#') && line.Split('=', 2) is [var key, var value])
                    inFile[new ConfigDefinition(section, key.Trim())] = value.Trim();
            }
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            var definition = new ConfigDefinition(section, key);
            T value = !inFile.TryGetValue(definition, out var text) ? defaultValue
                : (T)(typeof(T).IsEnum ? Enum.Parse(typeof(T), text) : Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture));
            var entry = new ConfigEntry<T>(this, definition, defaultValue, value, description);
            entries[definition] = entry;
            return entry;
        }

        /// <summary>
        /// Writes bound entries only; BepInEx also writes back unbound values read from the file,
        /// plus each setting's type and default.
        /// </summary>
        public void Save()
        {
            var lines = new List<string>();
            foreach (var section in entries.Values.GroupBy(e => e.Definition.Section))
            {
                lines.Add("[" + section.Key + "]");
                foreach (var e in section)
                    lines.AddRange(["", "# " + e.Description, e.Definition.Key + " = " + Convert.ToString(e.BoxedValue, CultureInfo.InvariantCulture)]);
                lines.Add("");
            }
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllLines(path, lines);
        }
    }
}
