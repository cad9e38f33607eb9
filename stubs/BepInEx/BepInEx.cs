// Stand-in for the BepInEx mod loader's plugin API (BaseUnityPlugin, PluginInfo, attributes, Chainloader, logging, config).
using System;
using System.Collections.Generic;
using BepInEx.Bootstrap;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        private PluginInfo info;
        private ManualLogSource logger;

        public PluginInfo Info
        {
            get
            {
                if (info != null) return info;
                var meta = (BepInPlugin)Attribute.GetCustomAttribute(GetType(), typeof(BepInPlugin));
                if (meta == null || !Chainloader.PluginInfos.TryGetValue(meta.GUID, out info))
                    info = new PluginInfo { Metadata = meta, Location = GetType().Assembly.Location };
                info.Instance = this;
                return info;
            }
        }

        public ManualLogSource Logger => logger ?? (logger = BepInEx.Logging.Logger.CreateLogSource(Info.Metadata?.Name ?? GetType().Name));
        public ConfigFile Config { get; } = new ConfigFile();
    }

    public class PluginInfo
    {
        public BepInPlugin Metadata { get; set; }
        public BepInDependency[] Dependencies { get; set; } = new BepInDependency[0];
        public string Location { get; set; }
        public BaseUnityPlugin Instance { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public BepInPlugin(string GUID, string Name, string Version)
        {
            this.GUID = GUID;
            this.Name = Name;
            this.Version = System.Version.TryParse(Version, out var v) ? v : null;
        }

        public string GUID { get; }
        public string Name { get; }
        public Version Version { get; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class BepInDependency : Attribute
    {
        [Flags]
        public enum DependencyFlags { HardDependency = 1, SoftDependency = 2 }

        public BepInDependency(string DependencyGUID, DependencyFlags Flags = DependencyFlags.HardDependency)
        {
            this.DependencyGUID = DependencyGUID;
            this.Flags = Flags;
        }

        public string DependencyGUID { get; }
        public DependencyFlags Flags { get; }
    }
}

namespace BepInEx.Bootstrap
{
    public static class Chainloader
    {
        // Filled by the host (GUID → info) before it adds the plugin components.
        public static Dictionary<string, PluginInfo> PluginInfos { get; } = new Dictionary<string, PluginInfo>();
    }
}

namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        public ManualLogSource(string sourceName) { SourceName = sourceName; }

        public string SourceName { get; }

        // BepInEx's console format, e.g. "[Info   :JJBADio] text".
        private void Log(string level, object data) => Console.Out.WriteLine($"[{level,-7}:{SourceName}] {data}");
        public void LogError(object data) => Log("Error", data);
        public void LogWarning(object data) => Log("Warning", data);
        public void LogMessage(object data) => Log("Message", data);
        public void LogInfo(object data) => Log("Info", data);
        public void LogDebug(object data) => Log("Debug", data);
    }

    public static class Logger
    {
        public static ManualLogSource CreateLogSource(string sourceName) => new ManualLogSource(sourceName);
    }
}

namespace BepInEx.Configuration
{
    // In memory only: nothing is read from or written to a .cfg file.
    public class ConfigFile
    {
        private readonly Dictionary<(string, string), object> entries = new Dictionary<(string, string), object>();

        /// <summary>
        /// The description is dropped here, while BepInEx keeps it on the entry's Description.
        /// </summary>
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            if (entries.TryGetValue((section, key), out object e)) return (ConfigEntry<T>)e;
            var entry = new ConfigEntry<T> { DefaultValue = defaultValue, Value = defaultValue };
            entries[(section, key)] = entry;
            return entry;
        }
    }

    public class ConfigEntry<T>
    {
        public T DefaultValue { get; internal set; }
        /// <summary>
        /// Setting Value raises no SettingChanged event and applies no acceptable-value clamp here,
        /// unlike BepInEx's ConfigEntry.
        /// </summary>
        public T Value { get; set; }
    }
}
