// Stand-in for the BepInEx mod loader's plugin base, config files and logging: a plain
// replacement that lets the plugin load outside the game. Not BepInEx itself.
using System;
using System.Collections.Generic;
using System.ComponentModel;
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
        public BepInPlugin(string GUID, string Name, string Version)
        {
            this.GUID = GUID;
            this.Name = Name;
            this.Version = Version;
        }

        public string GUID { get; }
        public string Name { get; }
        public string Version { get; }
    }

    public class PluginInfo
    {
        /// <summary>The path of the plugin's dll.</summary>
        public string Location { get; internal set; }
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected BaseUnityPlugin()
        {
            BepInPlugin metadata = GetType().GetCustomAttribute<BepInPlugin>();
            Info = new PluginInfo { Location = GetType().Assembly.Location };
            Logger = new ManualLogSource(metadata.Name);
            // The file goes in a config folder beside the plugin's dll, while BepInEx puts every
            // plugin's file in its own shared config folder.
            Config = new ConfigFile(Path.Combine(Path.GetDirectoryName(Info.Location), "config", metadata.GUID + ".cfg"));
        }

        public PluginInfo Info { get; }
        protected ManualLogSource Logger { get; }
        public ConfigFile Config { get; }
    }
}

namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        private readonly string _source;

        public ManualLogSource(string sourceName) => _source = sourceName;

        public void LogInfo(object data) => Log("Info", data);
        public void LogWarning(object data) => Log("Warning", data);
        public void LogError(object data) => Log("Error", data);

        /// <summary>
        /// Messages only go to the console in this stub, while BepInEx hands them to its registered
        /// log listeners.
        /// </summary>
        private void Log(string level, object data) => Console.WriteLine($"[{level}:{_source}] {data}");
    }
}

namespace BepInEx.Configuration
{
    public abstract class AcceptableValueBase
    {
        public abstract object Clamp(object value);
        public abstract string Describe();

        internal static string Text(object value) => TypeDescriptor.GetConverter(value).ConvertToInvariantString(value);
    }

    public class AcceptableValueRange<T> : AcceptableValueBase where T : IComparable
    {
        private readonly T _min;
        private readonly T _max;

        public AcceptableValueRange(T minValue, T maxValue)
        {
            _min = minValue;
            _max = maxValue;
        }

        public override object Clamp(object value) =>
            _min.CompareTo(value) > 0 ? _min : _max.CompareTo(value) < 0 ? _max : value;

        public override string Describe() => $"# Acceptable value range: From {Text(_min)} to {Text(_max)}";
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

    public abstract class ConfigEntryBase
    {
        internal string Section;
        internal string Key;
        internal ConfigDescription Description;
        internal abstract object Boxed { get; }
    }

    public class ConfigEntry<T> : ConfigEntryBase
    {
        private readonly ConfigFile _file;
        private T _value;

        internal ConfigEntry(ConfigFile file, T value)
        {
            _file = file;
            _value = value;
        }

        /// <summary>Setting clamps the value to its range and saves the file.</summary>
        public T Value
        {
            get => _value;
            set
            {
                _value = (T)(Description.AcceptableValues?.Clamp(value) ?? value);
                // Unlike BepInEx, setting a value raises no SettingChanged event here; the setter
                // only clamps and saves.
                _file.Save();
            }
        }

        internal override object Boxed => _value;
    }

    /// <summary>A config file of [Section] headers and Key = Value lines, each with its description.</summary>
    public class ConfigFile
    {
        private readonly string _path;
        private readonly Dictionary<(string, string), string> _read = new();
        private readonly List<ConfigEntryBase> _entries = new();

        public ConfigFile(string path)
        {
            _path = path;
            if (!File.Exists(path))
            {
                return;
            }
            string section = "";
            foreach (string line in File.ReadAllLines(path).Select(l => l.Trim()))
            {
                if (line.StartsWith('[') && line.EndsWith(']'))
                {
                    section = line[1..^1];
                }
                else if (!line.StartsWith('#') && line.Contains('='))
                {
                    int eq = line.IndexOf('=');
                    _read[(section, line[..eq].Trim())] = line[(eq + 1)..].Trim();
                }
            }
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description) =>
            Bind(section, key, defaultValue, new ConfigDescription(description));

        /// <summary>The file's value for section and key wins over the default when it can be read.</summary>
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription)
        {
            T value = defaultValue;
            if (_read.TryGetValue((section, key), out string text))
            {
                try
                {
                    value = (T)TypeDescriptor.GetConverter(typeof(T)).ConvertFromInvariantString(text);
                }
                catch (Exception)
                {
                    // A value that can't be read keeps the default, and the file is written back with it.
                }
            }
            // Binding the same section and key twice makes a second entry in this stub, while
            // BepInEx returns the entry it already bound.
            ConfigEntry<T> entry = new(this, value) { Section = section, Key = key, Description = configDescription };
            _entries.Add(entry);
            entry.Value = value;
            return entry;
        }

        /// <summary>Writes every bound entry, grouped by section, each with its description.</summary>
        internal void Save()
        {
            List<string> lines = new();
            // Only bound entries are written, so keys read from the file but never bound are
            // dropped, and no setting type or default value lines are added as BepInEx does.
            foreach (IGrouping<string, ConfigEntryBase> section in _entries.GroupBy(e => e.Section))
            {
                lines.Add($"[{section.Key}]");
                foreach (ConfigEntryBase entry in section)
                {
                    lines.Add("");
                    lines.Add("## " + entry.Description.Description);
                    if (entry.Description.AcceptableValues != null)
                    {
                        lines.Add(entry.Description.AcceptableValues.Describe());
                    }
                    lines.Add($"{entry.Key} = {AcceptableValueBase.Text(entry.Boxed)}");
                }
                lines.Add("");
            }
            Directory.CreateDirectory(Path.GetDirectoryName(_path));
            File.WriteAllLines(_path, lines);
        }
    }
}
