/*
 * Drives the spotlight in the hosted game. It opens with BackQuote, finds settings despite typos,
 * edits one with its refusal and save messages, runs commands and stat modifiers, and recalls
 * history. It then checks how the spotlight interacts with dropdowns, an interrupted press, a
 * waiting key capture and an unset spotlight key. SpotlightRuleTests calls the same rules
 * directly: search ranking and typo tolerance, affix parsing, argument completion, result and
 * history navigation, and the write guard.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using BepInEx;
using Host;
using RuneConfig;
using RuneConfig.Presentation;
using UnityEngine;
using Xunit;

namespace ConfigurationManager.Tests
{
    /// <summary>Job 7: the spotlight over the game, and the rules of its search, navigation and writes.</summary>
    public sealed class SpotlightTests : HostTest
    {
        /// <summary>
        /// A plugin with a six-value enum setting, added during the test so that the spotlight's
        /// dropdown can be checked against its lowest item.
        /// </summary>
        [BepInPlugin("test.tier", "Tier Mod", "1.0.0")]
        public class TierMod : BaseUnityPlugin
        {
            public enum Tier { Bronze, Iron, Silver, Black, Flametal, Legend }
            private void Awake() => Config.Bind("General", "Tier", Tier.Bronze, "Forge tier.");
        }

        [Fact]
        public void SpotlightEditsASettingAndRunsCommandsWithTheWindowClosed()
        {
            var game = new HostGame(_game, 1920, 1080);
            game.Run("key BackQuote");
            Assert.Contains("Spotlight", Texts(game));
            game.Run("type stak");
            var texts = Texts(game);
            // "stak" is one missing letter away from Stack size, which is listed right after the
            // query text with its section and current value.
            Assert.Equal("Stack size", texts[texts.IndexOf("stak") + 1]);
            Assert.Contains("Crafting · 50", texts);
            game.Run("key Return");
            Assert.Contains("Forge Tweaks · Crafting", Texts(game));
            Click(game, "50");
            foreach (string line in new[] { "type x", "key Return" }) game.Run(line);
            // A value that does not parse is refused with a message, and the setting keeps 50.
            Assert.Contains("The entry \"50x\" was refused; the value is kept.", Texts(game));
            Click(game, "50");
            foreach (string line in new[] { "key Backspace", "key Backspace", "type 64" }) game.Run(line);
            Click(game, "Save");
            Assert.Contains("Applied: Stack size = 64", Texts(game));
            // Save applies the value and writes it to the plugin's config file.
            Assert.Contains("Stack size = 64", File.ReadAllLines(Path.Combine(_game, "BepInEx", "config", "sample.forgetweaks.cfg")));

            Click(game, "Back to search");
            // Back to search restores the four-letter query, so four Backspaces clear it. "spawn
            // tr" is then completed to Troll and run by Return.
            foreach (string line in new[] { "key Backspace", "key Backspace", "key Backspace", "key Backspace", "type spawn tr", "key Return" }) game.Run(line);
            Assert.Contains("Spawned 1 × Troll near you", Texts(game));
            game.Run("type +10% health");
            Assert.Contains("+10% maximum health (increased)", Texts(game));
            game.Run("key Return");
            Assert.Contains("Applied +10% MaxHealth", Texts(game));
            game.Run("key UpArrow");
            // UpArrow fills the field with the last command run, in its command form rather than
            // its readable detail.
            Assert.Contains("hd_pov_affix MaxHealth inc 10", Texts(game));
            game.Run("key Escape");
            // Escape closes the spotlight, leaving no text rendered.
            Assert.Empty(Texts(game));
            // A dropdown of six in the editor stays inside it, so its lowest item is chosen.
            new GameObject("Tier Mod").AddComponent<TierMod>();
            foreach (string line in new[] { "key BackQuote", "type tier", "key Return" }) game.Run(line);
            Click(game, "Bronze");
            Click(game, "Legend");
            Click(game, "Save");
            Assert.Contains("Applied: Tier = Legend", Texts(game));
            // A press cut short by Esc leaves no grab behind, so a press outside closes the reopened spotlight.
            Rect save = Where(game, "Save");
            string at = FormattableString.Invariant($"{save.x} {save.y}");
            // The press on Save is released only after Escape closed the spotlight. The click at
            // 10 10 on the reopened spotlight must still close it.
            foreach (string line in new[] { "press " + at, "key Escape", "release " + at, "key BackQuote", "click 10 10" }) game.Run(line);
            Assert.Empty(Texts(game));
            // A key capture waiting in the window ends when the spotlight opens: Enter opens the hit.
            game.Run("key F1");
            Click(game, "Forge Tweaks");
            Click(game, "R + LeftControl");
            foreach (string line in new[] { "key BackQuote", "type stak", "key Return" }) game.Run(line);
            Assert.Contains("Forge Tweaks · Crafting", Texts(game));
            // With no spotlight key set, typed characters still reach the spotlight's fields.
            game.Plugin.Config.First(p => p.Key.Key == "Spotlight").Value.SetSerializedValue("");
            Click(game, "64");
            game.Run("type 1");
            Assert.Contains("641", Texts(game));
        }
    }

    /// <summary>The spotlight's rules: search ranking, typos, stat modifiers, argument completion, navigation and the guarded write.</summary>
    public class SpotlightRuleTests
    {
        private static RuneSpotEntry Setting(string name, string section = "General") =>
            new RuneSpotEntry { Kind = RuneSpotKind.Setting, Name = name, Section = section, Owner = "Forge Tweaks" };

        [Fact]
        public void FindRanksWholeNamesThenWordsAndForgivesOneTypo()
        {
            var catalog = new List<RuneSpotEntry>
            {
                Setting("Stack size", "Crafting"), Setting("Spark offset"), Setting("Max stack"), Setting("Stack"),
                new RuneSpotEntry { Kind = RuneSpotKind.Setting, Name = "Items", Description = "Items per stack." },
                new RuneSpotEntry { Kind = RuneSpotKind.Command, Name = "spawn", Description = "Spawns a creature", Owner = "Valheim" },
            };
            // An exact whole name ranks first, then names containing the word, and a
            // description-only match last. Spark offset and spawn share no word with the query.
            Assert.Equal(new[] { "Stack", "Stack size", "Max stack", "Items" }, RuneSpotSearch.Find(catalog, "stack").Select(h => h.Entry.Name));
            // A missing letter and a swap of two letters are one edit each.
            Assert.Equal("Stack size", RuneSpotSearch.Find(catalog, "stak size")[0].Entry.Name);
            Assert.Equal("Stack size", RuneSpotSearch.Find(catalog, "stcak crafting")[0].Entry.Name);
            // "stuk" needs two edits from "stack" (a to u, and the missing c), one more than is
            // forgiven.
            Assert.Empty(RuneSpotSearch.Find(catalog, "stuk"));
            // A command takes the words after its name as arguments.
            Assert.Equal("spawn Troll 2", RuneSpotSearch.Find(catalog, "spawn Troll 2")[0].Text);
        }

        [Fact]
        public void FindOffersStatModifiersOnlyInTheFormsTheirKeysHave()
        {
            var catalog = new List<RuneSpotEntry>
            {
                new RuneSpotEntry { Name = "maximum health", AffixStat = "MaxHealth", AffixForms = new[] { "Flat", "Inc", "More" }, Owner = "Valheim" },
                new RuneSpotEntry { Name = "movement speed", AffixStat = "MovementSpeed", AffixForms = new[] { "Inc" }, Owner = "Valheim" },
                Setting("Health bar"),
            };
            // "+10%" gives the Inc form with 10 in the command text, and "x1.5" gives More with
            // 1.5. "hp" also finds maximum health.
            var hits = RuneSpotSearch.Find(catalog, "+10% health");
            Assert.Equal("hd_pov_affix MaxHealth inc 10", hits[0].Text);
            Assert.Equal("+10% maximum health (increased)", hits[0].Detail);
            Assert.Equal("hd_pov_affix MaxHealth more 1.5", RuneSpotSearch.Find(catalog, "x1.5 hp")[0].Text);
            // Movement speed has only the Inc form, so a multiplier finds no modifier. A bare
            // number with no sign or x is not a modifier at all.
            Assert.DoesNotContain(RuneSpotSearch.Find(catalog, "x2 speed"), h => h.Entry.AffixStat != null);
            Assert.DoesNotContain(RuneSpotSearch.Find(catalog, "5 health"), h => h.Entry.AffixStat != null);
            // An Inc_ prefix and a Flat suffix are dropped, while the Inc at the start of
            // IncomingDamage stays as part of the name.
            Assert.Equal("maximum health", RuneSpotAffix.EnglishName("Inc_MaxHealth"));
            Assert.Equal("incoming damage", RuneSpotAffix.EnglishName("IncomingDamageFlat"));
        }

        [Theory]
        [InlineData("+10% health", "health", "Inc", 0.1f)]
        [InlineData("x1.5 damage", "damage", "More", 0.5f)]
        [InlineData("2× armor", "armor", "More", 1f)]
        [InlineData("-2,5 stamina regen", "stamina regen", "Flat", -2.5f)]
        [InlineData("5 health", null, null, 0f)]
        [InlineData("x-1 damage", null, null, 0f)]
        [InlineData("x10% health", null, null, 0f)]
        [InlineData("+10%", null, null, 0f)]
        public void AffixParseReadsTheFormAndValue(string input, string query, string form, float value)
        {
            // The parsed value differs from the command text: a percent is divided by 100 (10%
            // gives 0.1) and a multiplier is reduced by one (1.5 gives 0.5). A comma is read as a
            // decimal point. Rejected inputs are a bare number, a negative multiplier, a percent
            // after x, and a modifier with no stat name.
            Assert.Equal(query != null, RuneSpotAffix.Parse(input, out string q, out string f, out float v));
            if (query == null) return;
            Assert.Equal(query, q);
            Assert.Equal(form, f);
            Assert.Equal(value, v, 5);
        }

        [Fact]
        public void CompleteArgumentsMatchesTheSecondWordOnceAndKeepsTheTail()
        {
            var spawn = new RuneSpotEntry { Kind = RuneSpotKind.Command, Name = "spawn" };
            // The second word is matched as a case-insensitive prefix. troll is dropped as a
            // duplicate of Troll, and the empty name is skipped. The trailing 3 is kept after each
            // completion.
            var hits = RuneSpotSearch.CompleteArguments(spawn, new[] { "Troll", "troll", "Greyling", "", "Trollkin" }, "spawn tr 3");
            Assert.Equal(new[] { "spawn Troll 3", "spawn Trollkin 3" }, hits.Select(h => h.Text));
            Assert.True(hits[0].Score > 1500);
            // With an empty second word there is nothing to complete.
            Assert.Empty(RuneSpotSearch.CompleteArguments(spawn, new[] { "Troll" }, "spawn "));
        }

        [Fact]
        public void NavigationWalksResultsThenHistoryAndGivesTheDraftBack()
        {
            var history = new List<string> { "help", "spawn Boar" };
            var walk = new RuneSpotNavigation();
            // Moving down stays within the three results, stopping at 2, and returns the draft
            // unchanged.
            Assert.Equal("dr", walk.Move(1, 3, history, "dr"));
            Assert.Equal("dr", walk.Move(1, 3, history, "dr"));
            Assert.Equal("dr", walk.Move(1, 3, history, "dr"));
            Assert.Equal(2, walk.Selected);
            walk.Move(-1, 3, history, "dr");
            walk.Move(-1, 3, history, "dr");
            Assert.Equal(0, walk.Selected);
            // Moving up from the first result enters the history newest first and stops at the
            // oldest entry. Moving down walks back and finally returns the draft dr, with
            // HistoryIndex reset to -1.
            Assert.Equal("spawn Boar", walk.Move(-1, 3, history, "dr"));
            Assert.Equal("help", walk.Move(-1, 3, history, "spawn Boar"));
            Assert.Equal("help", walk.Move(-1, 3, history, "help"));
            Assert.Equal("spawn Boar", walk.Move(1, 3, history, "help"));
            Assert.Equal("dr", walk.Move(1, 3, history, "spawn Boar"));
            Assert.Equal(-1, walk.HistoryIndex);
        }

        [Fact]
        public void WriteGuardWritesOnlyAnUnlockedUnchangedValue()
        {
            int writes = 0;
            // The lock is checked first, then whether the value still equals the expected 50. The
            // write runs only when both pass.
            Assert.Equal(RuneSpotWriteResult.Locked, RuneSpotWriteGuard.Apply("50", () => false, () => "60", () => writes++));
            Assert.Equal(RuneSpotWriteResult.Conflict, RuneSpotWriteGuard.Apply("50", () => true, () => "60", () => writes++));
            Assert.Equal(0, writes);
            Assert.Equal(RuneSpotWriteResult.Applied, RuneSpotWriteGuard.Apply("50", () => true, () => "50", () => writes++));
            Assert.Equal(1, writes);
        }
    }
}
