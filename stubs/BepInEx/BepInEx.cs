// Stand-in for the BepInEx mod loader: plug-ins and their settings file, BepInEx/config/<guid>.cfg.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using BepInEx.Configuration;
using UnityEngine;

namespace BepInEx
{
    public class BepInPlugin(string GUID, string Name, string Version) : Attribute
    {
        public string GUID { get; } = GUID;
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected BaseUnityPlugin()
        {
            BepInPlugin info = (BepInPlugin)Attribute.GetCustomAttribute(GetType(), typeof(BepInPlugin));
            Config = new ConfigFile(Path.Combine("BepInEx", "config", info.GUID + ".cfg"));
        }

        public ConfigFile Config { get; }
    }
}

namespace BepInEx.Configuration
{
    public class ConfigEntry<T>
    {
        /// <summary>
        /// Setting Value here only stores it; in BepInEx the setter also saves the file (by
        /// default) and raises SettingChanged.
        /// </summary>
        public T Value { get; set; }
    }

    public class ConfigFile(string path)
    {
        // Read once; each Bind finds or adds its key here.
        private readonly List<string> lines = new List<string>(File.Exists(path) ? File.ReadAllLines(path) : new string[0]);

        // Reads key under [section]; a missing key is written there with its default and description.
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            string current = null;
            int end = -1;
            for (int i = 0; i < lines.Count; i++)
            {
                string line = lines[i].Trim();
                if (line.StartsWith("[") && line.EndsWith("]")) current = line.Substring(1, line.Length - 2);
                if (current != section) continue;
                end = i + 1;
                string[] pair = line.Split(new[] { '=' }, 2);
                if (pair.Length == 2 && pair[0].Trim() == key)
                {
                    return new ConfigEntry<T> { Value = (T)Convert.ChangeType(pair[1].Trim(), typeof(T), CultureInfo.InvariantCulture) };
                }
            }
            string[] entry = { "## " + description, key + " = " + Convert.ToString(defaultValue, CultureInfo.InvariantCulture), "" };
            if (end < 0)
            {
                lines.Add("[" + section + "]");
                end = lines.Count;
            }
            lines.InsertRange(end, entry);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllLines(path, lines);
            // Each call returns a new entry; BepInEx returns the same entry when a key is bound
            // again.
            return new ConfigEntry<T> { Value = defaultValue };
        }
    }
}
