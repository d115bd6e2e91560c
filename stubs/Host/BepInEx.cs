// Stand-in for BepInEx, the plug-in loader: the plug-in attributes and base class, the chainloader
// that loads the plug-ins it is given, config files kept as real text files, and the log.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        /// <summary>
        /// The version argument is ignored in this stub, whereas BepInEx parses it into the
        /// attribute's Version.
        /// </summary>
        public BepInPlugin(string GUID, string Name, string Version)
        {
            this.GUID = GUID;
            this.Name = Name;
        }

        public string GUID { get; }
        public string Name { get; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class BepInDependency : Attribute
    {
        public enum DependencyFlags
        {
            HardDependency = 1,
            SoftDependency = 2,
        }

        /// <summary>
        /// Flags is dropped in this stub, unlike BepInEx, which keeps it on the attribute.
        /// </summary>
        public BepInDependency(string DependencyGUID, DependencyFlags Flags)
        {
            this.DependencyGUID = DependencyGUID;
        }

        public string DependencyGUID { get; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class BepInProcess : Attribute
    {
        /// <summary>
        /// The process name is ignored in this stub; BepInEx loads such a plug-in only in a game
        /// process of that name.
        /// </summary>
        public BepInProcess(string ProcessName)
        {
        }
    }

    public static class Paths
    {
        /// <summary>Where the config files go; the host may move it.</summary>
        public static string ConfigPath { get; set; } = Path.Combine("BepInEx", "config");
    }

    public class PluginInfo
    {
        public BaseUnityPlugin Instance { get; internal set; }
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        /// <summary>Each plug-in's config file is named after its GUID.</summary>
        protected BaseUnityPlugin()
        {
            BepInPlugin plugin = GetType().GetCustomAttribute<BepInPlugin>();
            Logger = new ManualLogSource(plugin.Name);
            Config = new ConfigFile(Path.GetFullPath(Path.Combine(Paths.ConfigPath, plugin.GUID + ".cfg")));
        }

        public ConfigFile Config { get; }
        protected ManualLogSource Logger { get; }
    }
}

namespace BepInEx.Bootstrap
{
    public static class Chainloader
    {
        public static Dictionary<string, PluginInfo> PluginInfos { get; } = new Dictionary<string, PluginInfo>();

        /// <summary>
        /// The host's part: a game start. Loads the given plug-ins onto one manager object, each after
        /// those of its dependencies that are given; each is listed before it is created.
        /// </summary>
        public static void Load(params Type[] plugins)
        {
            PluginInfos.Clear();
            GameObject manager = new GameObject("BepInEx_Manager");
            Dictionary<string, Type> byGuid = plugins.ToDictionary(t => t.GetCustomAttribute<BepInPlugin>().GUID);
            void LoadOne(string guid)
            {
                if (PluginInfos.ContainsKey(guid) || !byGuid.TryGetValue(guid, out Type type))
                {
                    return;
                }
                // Every dependency is followed alike in this stub: one that was not given is
                // skipped and the plug-in still loads, whereas BepInEx does not load a plug-in
                // whose hard dependency is missing.
                foreach (BepInDependency dependency in type.GetCustomAttributes<BepInDependency>())
                {
                    LoadOne(dependency.DependencyGUID);
                }
                PluginInfo info = new PluginInfo();
                PluginInfos[guid] = info;
                info.Instance = (BaseUnityPlugin)manager.AddComponent(type);
            }
            foreach (string guid in byGuid.Keys)
            {
                LoadOne(guid);
            }
        }
    }
}

namespace BepInEx.Configuration
{
    public record ConfigDefinition(string Section, string Key);

    public class SettingChangedEventArgs : EventArgs
    {
        public SettingChangedEventArgs(ConfigEntryBase changedSetting)
        {
            ChangedSetting = changedSetting;
        }

        public ConfigEntryBase ChangedSetting { get; }
    }

    public abstract class ConfigEntryBase
    {
        internal ConfigFile Owner;
        internal ConfigDefinition Definition;
        internal string Description;
        public object DefaultValue { get; internal set; }
        public Type SettingType { get; internal set; }
        public abstract object BoxedValue { get; set; }
    }

    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        internal T value;

        /// <summary>A real change is saved and announced.</summary>
        public T Value
        {
            get => value;
            set
            {
                if (!EqualityComparer<T>.Default.Equals(this.value, value))
                {
                    this.value = value;
                    Owner.Changed(this);
                }
            }
        }

        public override object BoxedValue
        {
            get => Value;
            set => Value = (T)value;
        }
    }

    /// <summary>A plug-in's settings, kept in a text file of sections and "Key = value" lines.</summary>
    public class ConfigFile
    {
        private readonly string path;
        /// <summary>The values found in the file, waiting for their Bind.</summary>
        private readonly Dictionary<ConfigDefinition, string> read = new Dictionary<ConfigDefinition, string>();
        private readonly Dictionary<ConfigDefinition, ConfigEntryBase> entries = new Dictionary<ConfigDefinition, ConfigEntryBase>();

        public ConfigFile(string path)
        {
            this.path = path;
            string section = "";
            foreach (string line in File.Exists(path) ? File.ReadAllLines(path) : new string[0])
            {
                string text = line.Trim();
                int at = text.IndexOf('=');
                if (text.StartsWith("[") && text.EndsWith("]"))
                {
                    section = text.Substring(1, text.Length - 2);
                }
                else if (!text.StartsWith("#") && at > 0)
                {
                    read[new ConfigDefinition(section, text.Substring(0, at).Trim())] = text.Substring(at + 1).Trim();
                }
            }
        }

        public event EventHandler<SettingChangedEventArgs> SettingChanged;

        public ConfigEntryBase this[ConfigDefinition key] => entries[key];

        public bool ContainsKey(ConfigDefinition key)
        {
            return entries.ContainsKey(key);
        }

        /// <summary>The setting, with the value from the file when it has one, else the default.</summary>
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            ConfigDefinition definition = new ConfigDefinition(section, key);
            if (entries.TryGetValue(definition, out ConfigEntryBase bound))
            {
                return (ConfigEntry<T>)bound;
            }
            ConfigEntry<T> entry = new ConfigEntry<T> { Owner = this, Definition = definition, Description = description, DefaultValue = defaultValue, SettingType = typeof(T), value = defaultValue };
            if (read.TryGetValue(definition, out string text))
            {
                entry.value = typeof(T) == typeof(Color) && ColorUtility.TryParseHtmlString("#" + text, out Color color)
                    ? (T)(object)color
                    : (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture);
            }
            entries[definition] = entry;
            Save();
            return entry;
        }

        internal void Changed(ConfigEntryBase entry)
        {
            Save();
            SettingChanged?.Invoke(this, new SettingChangedEventArgs(entry));
        }

        /// <summary>Writes every setting under its section, with its description, type and default.</summary>
        private void Save()
        {
            StringBuilder text = new StringBuilder();
            foreach (IGrouping<string, ConfigEntryBase> section in entries.Values.GroupBy(e => e.Definition.Section))
            {
                text.Append($"[{section.Key}]\n\n");
                foreach (ConfigEntryBase e in section)
                {
                    text.Append($"## {e.Description}\n# Setting type: {e.SettingType.Name}\n# Default value: {Write(e.DefaultValue)}\n{e.Definition.Key} = {Write(e.BoxedValue)}\n\n");
                }
            }
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text.ToString());
        }

        private static string Write(object value)
        {
            return value is Color color ? ColorUtility.ToHtmlStringRGBA(color) : Convert.ToString(value, CultureInfo.InvariantCulture);
        }
    }
}

namespace BepInEx.Logging
{
    /// <summary>Prints to the console.</summary>
    public class ManualLogSource
    {
        private readonly string source;

        public ManualLogSource(string sourceName)
        {
            source = sourceName;
        }

        public void LogInfo(object data)
        {
            Console.WriteLine($"[Info: {source}] {data}");
        }

        public void LogWarning(object data)
        {
            Console.WriteLine($"[Warning: {source}] {data}");
        }
    }
}
