// Stand-in for BepInEx: BaseUnityPlugin, BepInPlugin, PluginInfo, Chainloader, Paths and ManualLogSource.
using System;
using System.Collections.Generic;
using System.IO;
using BepInEx.Bootstrap;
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
            this.GUID = GUID; this.Name = Name; this.Version = new Version(Version);
        }
        public string GUID { get; }
        public string Name { get; }
        public Version Version { get; }
    }

    public class PluginInfo
    {
        public BepInPlugin Metadata { get; set; }
        public BaseUnityPlugin Instance { get; set; }
        /// <summary>Path of the plug-in's assembly file.</summary>
        public string Location { get; set; }
    }

    /// <summary>Folders under the game's root; the host sets the root.</summary>
    public static class Paths
    {
        public static string GameRootPath { get; set; } = Environment.CurrentDirectory;
        public static string BepInExRootPath => Path.Combine(GameRootPath, "BepInEx");
        public static string ConfigPath => Path.Combine(BepInExRootPath, "config");
        public static string PluginPath => Path.Combine(BepInExRootPath, "plugins");
    }

    /// <summary>As the loader builds it: metadata from the attribute, info from Chainloader, a config file per GUID.</summary>
    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected BaseUnityPlugin()
        {
            var metadata = (BepInPlugin)Attribute.GetCustomAttribute(GetType(), typeof(BepInPlugin))
                ?? throw new InvalidOperationException("Plugin " + GetType().Name + " has no BepInPlugin attribute.");
            if (!Chainloader.PluginInfos.TryGetValue(metadata.GUID, out var info))
                Chainloader.PluginInfos[metadata.GUID] = info = new PluginInfo { Metadata = metadata, Location = GetType().Assembly.Location };
            info.Instance = this;
            Info = info;
            Logger = new ManualLogSource(metadata.Name);
            Config = new ConfigFile(Path.Combine(Paths.ConfigPath, metadata.GUID + ".cfg"), false, metadata);
        }
        public PluginInfo Info { get; }
        public ConfigFile Config { get; }
        protected ManualLogSource Logger { get; }
    }
}

namespace BepInEx.Bootstrap
{
    public static class Chainloader
    {
        public static Dictionary<string, PluginInfo> PluginInfos { get; } = new Dictionary<string, PluginInfo>();
    }
}

namespace BepInEx.Logging
{
    public enum LogLevel { None = 0, Fatal = 1, Error = 2, Warning = 4, Message = 8, Info = 16, Debug = 32 }

    /// <summary>Writes each line to standard output, as the loader's console does.</summary>
    public class ManualLogSource
    {
        public ManualLogSource(string sourceName) { SourceName = sourceName; }
        public string SourceName { get; }
        /// <summary>
        /// Writes straight to standard output; in BepInEx a log source only raises its LogEvent,
        /// and the registered listeners, such as the console, do the writing.
        /// </summary>
        public void Log(LogLevel level, object data) => Console.WriteLine("[" + level.ToString().PadRight(7) + ":" + SourceName.PadLeft(10) + "] " + data);
        public void LogWarning(object data) => Log(LogLevel.Warning, data);
    }
}
