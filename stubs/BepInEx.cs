// Stand-in for BepInEx 5, the plug-in loader (not served here): only the members that src/ calls.
// A working replacement for its config: Save writes <game folder>/BepInEx/config/<GUID>.cfg and the
// next start's Bind reads it back. The game folder is the folder of the running program.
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

    public static class Paths
    {
        public static readonly string PluginPath = Path.Combine(AppContext.BaseDirectory, "BepInEx", "plugins");
        public static readonly string ConfigPath = Path.Combine(AppContext.BaseDirectory, "BepInEx", "config");
    }

    public class BaseUnityPlugin : MonoBehaviour
    {
        public ConfigFile Config { get; }
        protected ManualLogSource Logger { get; }

        protected BaseUnityPlugin()
        {
            var info = GetType().GetCustomAttribute<BepInPlugin>();
            Config = new ConfigFile(Path.Combine(Paths.ConfigPath, info.GUID + ".cfg"));
            Logger = new ManualLogSource(info.Name);
        }
    }
}

namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        readonly string sourceName;

        public ManualLogSource(string sourceName)
        {
            this.sourceName = sourceName;
        }

        public void LogInfo(object data) => Console.WriteLine($"[Info: {sourceName}] {data}");
        public void LogWarning(object data) => Console.WriteLine($"[Warning: {sourceName}] {data}");
    }
}

namespace BepInEx.Configuration
{
    public class ConfigDescription
    {
        public string Description { get; }

        public ConfigDescription(string description)
        {
            Description = description;
        }
    }

    public class ConfigEntry<T>
    {
        /// <summary>
        /// A plain field, so setting it neither raises SettingChanged nor saves, unlike BepInEx,
        /// which by default saves on each set; here only Save writes.
        /// </summary>
        public T Value;
    }

    // "[Section]" lines, then "Key = Value" lines, numbers in invariant culture.
    public class ConfigFile
    {
        readonly string path;
        readonly Dictionary<string, string> saved = new Dictionary<string, string>();
        readonly List<(string section, string key, Func<object> value)> entries = new List<(string, string, Func<object>)>();

        public ConfigFile(string path)
        {
            this.path = path;
            if (!File.Exists(path)) return;
            string section = "";
            foreach (var line in File.ReadAllLines(path).Select(l => l.Trim()))
            {
                int equals = line.IndexOf('=');
                if (line.StartsWith("[") && line.EndsWith("]")) section = line.Substring(1, line.Length - 2);
                else if (equals > 0) saved[section + "/" + line.Substring(0, equals).Trim()] = line.Substring(equals + 1).Trim();
            }
        }

        /// <summary>
        /// Unlike BepInEx, which hands back the existing entry for a repeated section and key and
        /// writes the description to the file, this stub adds a new entry each time and ignores
        /// configDescription.
        /// </summary>
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription)
        {
            var entry = new ConfigEntry<T> { Value = defaultValue };
            if (saved.TryGetValue(section + "/" + key, out var text))
                entry.Value = (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture);
            entries.Add((section, key, () => entry.Value));
            return entry;
        }

        public void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            var lines = new List<string>();
            foreach (var group in entries.GroupBy(e => e.section))
            {
                lines.Add($"[{group.Key}]");
                lines.AddRange(group.Select(e => $"{e.key} = {Convert.ToString(e.value(), CultureInfo.InvariantCulture)}"));
                lines.Add("");
            }
            File.WriteAllLines(path, lines);
        }
    }
}
