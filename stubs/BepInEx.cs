// Stand-in for the BepInEx plug-in loader's API (BepInEx, BepInEx.Logging, BepInEx.Configuration): the plug-in base
// class, a log source that writes to standard output and a plain .cfg settings file. Not the loader itself.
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
        public BepInPlugin(string guid, string name, string version) { GUID = guid; Name = name; Version = version; }
        public string GUID { get; }
        public string Name { get; }
        public string Version { get; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class BepInDependency : Attribute
    {
        public BepInDependency(string dependencyGuid) { DependencyGUID = dependencyGuid; }
        public string DependencyGUID { get; }
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected BaseUnityPlugin()
        {
            BepInPlugin info = GetType().GetCustomAttribute<BepInPlugin>();
            Logger = new ManualLogSource(info.Name);
            // The loader keeps a plug-in's settings in BepInEx/config/<GUID>.cfg beside the program.
            Config = new ConfigFile(Path.Combine(AppContext.BaseDirectory, "BepInEx", "config", info.GUID + ".cfg"));
        }

        protected ManualLogSource Logger { get; }
        public ConfigFile Config { get; }
    }
}

namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        private readonly string m_sourceName;
        public ManualLogSource(string sourceName) { m_sourceName = sourceName; }

        public void LogInfo(object data) { Write("Info", data); }
        public void LogWarning(object data) { Write("Warning", data); }
        public void LogError(object data) { Write("Error", data); }

        private void Write(string level, object data) { Console.WriteLine($"[{level,-7}:{m_sourceName}] {data}"); }
    }
}

namespace BepInEx.Configuration
{
    public struct KeyboardShortcut
    {
        private readonly KeyCode[] m_modifiers;

        public KeyboardShortcut(KeyCode mainKey, params KeyCode[] modifiers) { MainKey = mainKey; m_modifiers = modifiers; }

        public KeyCode MainKey { get; }

        public bool IsDown()
        {
            return MainKey != KeyCode.None && Input.GetKeyDown(MainKey) && (m_modifiers ?? new KeyCode[0]).All(Input.GetKey);
        }

        public override string ToString() { return string.Join(" + ", new[] { MainKey }.Concat(m_modifiers ?? new KeyCode[0])); }

        public static KeyboardShortcut Deserialize(string text)
        {
            KeyCode[] keys = text.Split('+').Select(k => (KeyCode)Enum.Parse(typeof(KeyCode), k.Trim())).ToArray();
            return new KeyboardShortcut(keys[0], keys.Skip(1).ToArray());
        }
    }

    public abstract class ConfigEntryBase
    {
        protected ConfigEntryBase(string section, string key, string description) { Section = section; Key = key; Description = description; }
        public string Section { get; }
        public string Key { get; }
        public string Description { get; }
        internal abstract string Text { get; set; }
    }

    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        private readonly ConfigFile m_file;
        private T m_value;

        internal ConfigEntry(ConfigFile file, string section, string key, T defaultValue, string description) : base(section, key, description)
        {
            m_file = file;
            m_value = defaultValue;
        }

        /// <summary>Setting the value saves the file, as the loader does.</summary>
        public T Value { get { return m_value; } set { m_value = value; m_file.Save(); } }

        internal override string Text
        {
            get { return m_value is IFormattable f ? f.ToString(null, CultureInfo.InvariantCulture) : Convert.ToString(m_value, CultureInfo.InvariantCulture); }
            set
            {
                object parsed = typeof(T) == typeof(KeyboardShortcut) ? KeyboardShortcut.Deserialize(value)
                    : typeof(T) == typeof(string) ? value
                    : Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
                m_value = (T)parsed;
            }
        }
    }

    /// <summary>A plain .cfg file: "[Section]" headers, "## description" comments and "Key = Value" lines.</summary>
    public class ConfigFile
    {
        private readonly string m_path;
        private readonly Dictionary<string, string> m_saved = new Dictionary<string, string>();
        private readonly List<ConfigEntryBase> m_entries = new List<ConfigEntryBase>();

        public ConfigFile(string path)
        {
            m_path = path;
            if (!File.Exists(path)) { return; }
            string section = "";
            foreach (string raw in File.ReadAllLines(path))
            {
                string line = raw.Trim();
                int eq = line.IndexOf('=');
                if (line.StartsWith("[") && line.EndsWith("]")) { section = line.Substring(1, line.Length - 2); }
                else if (!line.StartsWith("#") && eq > 0) { m_saved[section + "\n" + line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim(); }
            }
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            // Binding the same section and key twice makes a second entry in this stub, and both
            // are written to the file. BepInEx returns the entry already bound.
            var entry = new ConfigEntry<T>(this, section, key, defaultValue, description);
            if (m_saved.TryGetValue(section + "\n" + key, out string text))
            {
                // A value that does not parse leaves the default.
                try { entry.Text = text; } catch (Exception) { }
            }
            m_entries.Add(entry);
            Save();
            return entry;
        }

        internal void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(m_path));
            var lines = new List<string>();
            foreach (IGrouping<string, ConfigEntryBase> section in m_entries.GroupBy(e => e.Section))
            {
                lines.Add($"[{section.Key}]");
                foreach (ConfigEntryBase e in section)
                {
                    lines.Add("");
                    lines.Add("## " + e.Description.Replace("\n", "\n## "));
                    lines.Add($"{e.Key} = {e.Text}");
                }
                lines.Add("");
            }
            File.WriteAllLines(m_path, lines);
        }
    }
}
