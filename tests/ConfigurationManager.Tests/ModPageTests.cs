using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Host;
using UnityEngine;
using Xunit;

namespace ConfigurationManager.Tests
{
    /// <summary>Job 9: mod pages, through the plug-in as the host example drives it, and the metadata rules they rest on.</summary>
    public sealed class ModPageTests : HostTest
    {
        /// <summary>The lookup runs in the background: frames pass until its status shows, for at most ten seconds.</summary>
        private static void Wait(HostGame game, string status)
        {
            for (int i = 0; i < 100 && !Texts(game).Contains(status); i++) game.Run("wait 0.1");
            Assert.Contains(status, Texts(game));
        }

        [Fact]
        public void TheLookupFillsRavenMapsPageElseTheButtonOffersSearches()
        {
            var game = new HostGame(_game, 1920, 1080);
            game.Run("key F1");
            Click(game, "Raven Maps");
            Assert.Contains("checking…", Texts(game));
            Wait(game, "verified");
            Assert.Equal(new[] { "opened https://thunderstore.io/c/valheim/p/Muninn/RavenMaps/" }, Click(game, "Thunderstore"));

            // Without the record the page stays unverified; the button opens the search menu over the disabled window.
            File.Delete(Path.Combine(_game, "PackageSite", "Muninn", "RavenMaps.json"));
            game = new HostGame(_game, 1920, 1080);
            game.Run("key F1");
            Wait(game, "not found");
            Click(game, "Find the mod");
            var texts = Texts(game);
            foreach (string link in new[] { "Search thunderstore.io", "Search nexusmods.com", "Search hexium.gg", "Mod website" }) Assert.Contains(link, texts);
            // The menu shows no tip of the row's info button under it.
            game.Run("move 1545 395");
            Assert.DoesNotContain("About this setting", Texts(game));
            // A press outside only closes it; Esc closes it before the window.
            Click(game, "Forge Tweaks");
            texts = Texts(game);
            Assert.DoesNotContain("Mod website", texts);
            Assert.DoesNotContain("Items per stack.", texts);
            Click(game, "Find the mod");
            game.Run("key Escape");
            texts = Texts(game);
            Assert.DoesNotContain("Mod website", texts);
            Assert.Contains("Find the mod", texts);
            Click(game, "Find the mod");
            Assert.Equal(new[] { "opened https://www.google.com/search?q=site%3Ahexium.gg%20Valheim%20Raven%20Maps" }, Click(game, "Search hexium.gg"));
            Click(game, "Find the mod");
            Assert.Equal(new[] { "opened https://github.com/muninn/ravenmaps" }, Click(game, "Mod website"));

            // Forge Tweaks has no package: no lookup, and the searches at once.
            Click(game, "Forge Tweaks");
            Click(game, "Find the mod");
            texts = Texts(game);
            Assert.Contains("Search nexusmods.com", texts);
            Assert.DoesNotContain("Mod website", texts);
            Assert.DoesNotContain("not found", texts);
        }

        [Fact]
        public void PagesAndIdentityComeOnlyFromPackageFoldersKnownPagesAndTheSamePackageOnTheQueriedSite()
        {
            string root = Path.Combine(_game, "plugins"), package = Path.Combine(root, "Muninn-RavenMaps-1.0.0");
            Directory.CreateDirectory(Path.Combine(package, "bin"));
            File.WriteAllText(Path.Combine(package, "manifest.json"), "{\"name\":\"RavenMaps\",\"version_number\":\"1.0.0\",\"website_url\":\"https://github.com/muninn/ravenmaps\","
                + "\"package_url\":\"https://evilthunderstore.io/c/valheim/p/Muninn/RavenMaps/\",\"url\":\"https://www.nexusmods.com/valheim/mods/12\"}");
            var read = RuneModMetadata.Read("g", "Raven Maps", Path.Combine(package, "bin", "RavenMaps.dll"), root);
            Assert.Equal(("Muninn", "RavenMaps", "https://github.com/muninn/ravenmaps"), (read.Owner, read.Package, read.Website));
            Assert.Null(read.Thunderstore);
            Assert.Equal("https://www.nexusmods.com/valheim/mods/12", read.Nexus);
            // Above the plug-ins folder nothing is read; a folder not named Owner-Name-Version gives no identity.
            Assert.Null(RuneModMetadata.Read("g", "Raven Maps", Path.Combine(package, "RavenMaps.dll"), Path.Combine(package, "bin")).Website);
            Assert.False(RuneModMetadata.PackageIdentity("Mun-inn-RavenMaps-1.0.0", "RavenMaps", "1.0.0", out _));
            read.AddLink("https://thunderstore.io/c/valheim/p/Muninn/RavenMaps/extra/");
            read.AddLink("http://thunderstore.io/c/valheim/p/Muninn/RavenMaps/");

            string Record(string space, string community, string page) => "{\"name\":\"RavenMaps\",\"namespace\":\"" + space + "\",\"community_listings\":[{\"community\":\""
                + community + "\"}],\"package_url\":\"" + page + "\"}";
            const string good = "https://thunderstore.io/c/valheim/p/Muninn/RavenMaps/";
            Assert.True(RuneModMetadata.ReadPackageResponse(Record("Muninn", "valheim", good), "Muninn", "RavenMaps", "thunderstore.io", out string url, out _));
            Assert.Equal(good, url);
            foreach (string refused in new[] { Record("Hugin", "valheim", good), Record("Muninn", "riskofrain2", good), Record("Muninn", "valheim", "https://hexium.gg/mods/Muninn/RavenMaps/") })
                Assert.False(RuneModMetadata.ReadPackageResponse(refused, "Muninn", "RavenMaps", "thunderstore.io", out _, out _));
        }
    }
}
