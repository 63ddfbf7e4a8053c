// Stand-in for the BepInEx mod loader: only the members that the plugin and its hosts call. BepInEx itself replaces it.
using System;
using System.IO;
using System.Linq;
using BepInEx.Configuration;
using BepInEx.Logging;

namespace BepInEx {
    public class BepInPlugin : Attribute {
        /// <summary>
        /// The stub drops Version, while BepInEx's own attribute keeps it as a parsed version.
        /// </summary>
        public BepInPlugin(string GUID, string Name, string Version) { this.GUID = GUID; this.Name = Name; }
        public string GUID { get; }
        public string Name { get; }
    }

    public static class Paths {
        public static string ConfigPath { get; set; }   // set by the host
    }

    public abstract class BaseUnityPlugin : UnityEngine.MonoBehaviour {
        protected BaseUnityPlugin() {
            BepInPlugin info = (BepInPlugin)Attribute.GetCustomAttribute(GetType(), typeof(BepInPlugin));
            Logger = new ManualLogSource(info.Name);
            Config = new ConfigFile(Path.Combine(Paths.ConfigPath, info.GUID + ".cfg"));
        }

        public ConfigFile Config { get; }
        protected ManualLogSource Logger { get; }
    }
}

namespace BepInEx.Configuration {
    /// <summary>Reads 'Key = Value' lines; a missing setting is written with its default</summary>
    public class ConfigFile {
        private readonly string m_path;

        public ConfigFile(string path) { m_path = path; }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description) {
            string prefix = key + " =";
            // Only the key is matched, whatever section its line is in, unlike BepInEx, where each
            // key belongs to its section.
            string line = File.Exists(m_path) ? File.ReadLines(m_path).FirstOrDefault(l => l.StartsWith(prefix)) : null;
            if (line != null) { return new ConfigEntry<T> { Value = (T)Convert.ChangeType(line.Substring(prefix.Length).Trim(), typeof(T)) }; }
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(m_path)));
            File.AppendAllText(m_path, "[" + section + "]\n## " + description + "\n" + key + " = " + defaultValue + "\n\n");
            return new ConfigEntry<T> { Value = defaultValue };
        }
    }

    public class ConfigEntry<T> {
        public T Value { get; set; }
    }
}

namespace BepInEx.Logging {
    public class ManualLogSource {
        private readonly string m_name;

        public ManualLogSource(string name) { m_name = name; }

        public void LogWarning(object data) { Console.WriteLine("[Warning:" + m_name + "] " + data); }
    }
}
