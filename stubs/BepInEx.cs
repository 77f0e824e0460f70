// Stand-in for BepInEx: plug-in attributes, a logger, and a config file that reads and writes
// its values.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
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

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class BepInDependency(string DependencyGUID) : Attribute { }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected BaseUnityPlugin()
        {
            var info = (BepInPlugin)Attribute.GetCustomAttribute(GetType(), typeof(BepInPlugin));
            new ManualLogSource("BepInEx").LogInfo($"Loading [{info.Name} {info.Version}]");
            Logger = new ManualLogSource(info.Name);
            Config = new ConfigFile(Path.Combine("BepInEx", "config", info.GUID + ".cfg"));
        }

        protected ManualLogSource Logger { get; }
        public ConfigFile Config { get; }
    }
}

namespace BepInEx.Logging
{
    /// <summary>Prints "[Level:Name] text"; every line written is kept in <see cref="s_lines"/>.</summary>
    public class ManualLogSource(string name)
    {
        public static readonly List<string> s_lines = new();

        public void LogInfo(object data) => Log("Info", data);
        public void LogWarning(object data) => Log("Warning", data);
        public void LogError(object data) => Log("Error", data);

        private void Log(string level, object data)
        {
            string line = $"[{level}:{name}] {data}";
            lock (s_lines) s_lines.Add(line);
            System.Console.WriteLine(line);
        }
    }
}

namespace BepInEx.Configuration
{
    /// <summary>
    /// acceptableValues and tags are dropped here, so no value is clamped or checked, unlike
    /// BepInEx, which keeps them and clamps the entry's value to the acceptable range.
    /// </summary>
    public class ConfigDescription(string description, object acceptableValues = null, params object[] tags)
    {
        public string Description { get; } = description;
    }

    /// <summary>Reads "[Section]" and "Key = value" lines; writes every bound entry back.</summary>
    public class ConfigFile
    {
        private readonly string m_path;
        private readonly Dictionary<string, string> m_read = new();
        private readonly List<ConfigEntryBase> m_entries = new();

        public ConfigFile(string path)
        {
            m_path = path;
            string section = "";
            if (File.Exists(path))
                foreach (string line in File.ReadAllLines(path).Select(l => l.Trim()))
                    if (line.StartsWith('['))
                        section = line.Trim('[', ']');
                    else if (!line.StartsWith('#') && line.IndexOf('=') is int at and > 0)
                        m_read[section + "." + line[..at].Trim()] = line[(at + 1)..].Trim();
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description) =>
            Bind(section, key, defaultValue, new ConfigDescription(description));

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription description)
        {
            var entry = new ConfigEntry<T>(this, section, key, defaultValue, description);
            if (m_read.TryGetValue(section + "." + key, out string text)) entry.m_value = (T)ConfigEntryBase.Parse(text, typeof(T));
            m_entries.Add(entry);
            Save();
            return entry;
        }

        public void Save()
        {
            var text = new StringBuilder();
            foreach (var section in m_entries.GroupBy(e => e.Section))
            {
                text.Append($"[{section.Key}]\n\n");
                foreach (var e in section)
                    text.Append($"## {e.Description.Description}\n# Default value: {ConfigEntryBase.Write(e.DefaultValue)}\n{e.Key} = {ConfigEntryBase.Write(e.BoxedValue)}\n\n");
            }
            Directory.CreateDirectory(Path.GetDirectoryName(m_path));
            File.WriteAllText(m_path, text.ToString());
        }
    }

    public abstract class ConfigEntryBase(ConfigFile file, string section, string key, object defaultValue, ConfigDescription description)
    {
        public ConfigFile ConfigFile { get; } = file;
        public string Section { get; } = section;
        public string Key { get; } = key;
        public object DefaultValue { get; } = defaultValue;
        public ConfigDescription Description { get; } = description;
        public abstract object BoxedValue { get; }

        /// <summary>Colours are written as hex RRGGBBAA, all else as text.</summary>
        internal static string Write(object value) => value is Color c
            ? string.Concat(new[] { c.r, c.g, c.b, c.a }.Select(v => ((int)Math.Round(v * 255)).ToString("X2")))
            : value.ToString();

        /// <summary>
        /// Only Color is converted; any other type comes back as the raw string, unlike BepInEx,
        /// which converts bools, numbers, enums and other supported types from their text.
        /// </summary>
        internal static object Parse(string text, Type type) => type == typeof(Color)
            ? new Color(Hex(text, 0), Hex(text, 2), Hex(text, 4), Hex(text, 6))
            : text;

        private static float Hex(string text, int at) => Convert.ToInt32(text.Substring(at, 2), 16) / 255f;
    }

    public sealed class ConfigEntry<T>(ConfigFile file, string section, string key, T defaultValue, ConfigDescription description)
        : ConfigEntryBase(file, section, key, defaultValue, description)
    {
        internal T m_value = defaultValue;

        public event EventHandler SettingChanged;

        public T Value
        {
            get => m_value;
            set
            {
                if (Equals(m_value, value)) return;
                m_value = value;
                ConfigFile.Save();
                SettingChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public override object BoxedValue => m_value;
    }
}

/// <summary>How a configuration manager shows a setting; named with no using, so it stands in the
/// global namespace.</summary>
public sealed class ConfigurationManagerAttributes
{
    public bool? IsAdminOnly;
}
