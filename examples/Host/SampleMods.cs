using System;
using System.ComponentModel;
using BepInEx;
using BepInEx.Configuration;
using UnityEngine;

namespace Host
{
    /// <summary>A sample mod with a config entry of each kind the window edits, a read-only one and an attributed property.</summary>
    [BepInPlugin("sample.forgetweaks", "Forge Tweaks", "1.2.0")]
    public class ForgeTweaks : BaseUnityPlugin
    {
        public enum Difficulty { Casual, Normal, Hard }
        [Flags] public enum Stations { None = 0, Workbench = 1, Forge = 2, Cauldron = 4 }

        [Browsable(true), DisplayName("Ore yield"), Description("Ore dropped per rock."), Category("Mining")]
        public float OreYield { get; set; } = 1f;

        private void Awake()
        {
            Config.Bind("General", "Enabled", true, "Turns the tweaks on.");
            Config.Bind("General", "Difficulty", Difficulty.Normal, "How hard crafting is.");
            Config.Bind("Crafting", "Stack size", 50, new ConfigDescription("Items per stack.", new AcceptableValueRange<int>(1, 999)));
            Config.Bind("Crafting", "Repair cost multiplier", 1f, new ConfigDescription("Multiplier of repair costs.", new AcceptableValueRange<float>(0f, 5f)));
            Config.Bind("Crafting", "Repair stations", Stations.Workbench | Stations.Forge, "Stations that repair items.");
            Config.Bind("Crafting", "Greeting", "Well met", "Shown at the forge.");
            Config.Bind("Visuals", "Glow colour", new Color(1f, 0.5f, 0f, 1f), "Colour of the forge glow.");
            Config.Bind("Visuals", "Spark offset", new Vector3(0f, 1.5f, 0f), "Where sparks appear.");
            Config.Bind("Keys", "Repair all", new KeyboardShortcut(KeyCode.R, KeyCode.LeftControl), "Repairs every item.");
            Config.Bind("Server", "Server version", "0.217.46", new ConfigDescription("Set by the server.", null, new ReadOnlyAttribute(true)));
        }
    }

    /// <summary>A sample mod installed from a package folder, with its manifest and icon.</summary>
    [BepInPlugin("sample.ravenmaps", "Raven Maps", "1.0.0")]
    public class RavenMaps : BaseUnityPlugin
    {
        public const string Folder = "Muninn-RavenMaps-1.0.0";
        public const string Manifest = "{\"name\":\"RavenMaps\",\"version_number\":\"1.0.0\",\"website_url\":\"https://github.com/muninn/ravenmaps\",\"description\":\"Shared map pins.\"}";
        /// <summary>The package site's record of this package (its manifest names no package page).</summary>
        public const string Record = "{\"name\":\"RavenMaps\",\"namespace\":\"Muninn\",\"package_url\":\"https://thunderstore.io/c/valheim/p/Muninn/RavenMaps/\","
            + "\"community_listings\":[{\"community\":\"valheim\"}],\"latest\":{\"website_url\":\"https://github.com/muninn/ravenmaps\"}}";

        private void Awake()
        {
            Config.Bind("Map", "Share pins", true, "Shares map pins with the party.");
            Config.Bind("Map", "Zoom cooldown", 0.5f, new ConfigDescription("Seconds between zoom steps.", new AcceptableValueRange<float>(0f, 3f)));
        }
    }
}
