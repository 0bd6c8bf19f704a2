/*
 * Checks the console drawn inside the window through a HostGame. It covers command hints, Tab
 * completion, running lines, history recall across a restart on the same _game folder, and which
 * part takes the keys when console, page fields and spotlight are open together. ConsoleRuleTests
 * checks the logic behind this on plain data: matching, history trimming, rich-text stripping and
 * the command scope.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Host;
using RuneConfig.Presentation;
using UnityEngine;
using Xunit;

namespace ConfigurationManager.Tests
{
    /// <summary>The game's console in the window, and the rules it rests on.</summary>
    public sealed class ConsoleTests : HostTest
    {
        /// <summary>
        /// Hint line drawn while the console input is open; its absence means the console is
        /// closed.
        /// </summary>
        private const string Shell = "Enter to run · Tab to complete · ↑↓ history";
        [Fact]
        public void ConsoleCompletesRunsAndRecallsCommandsAcrossStarts()
        {
            var game = new HostGame(_game, 1920, 1080);
            game.Run("key F1");
            // This point is the console input at the bottom of the window.
            game.Run("click 350 946");
            game.Run("type sp");
            var texts = Texts(game);
            Assert.Contains("spawn", texts);
            Assert.Contains("[prefab] [amount] - Spawns a creature near you", texts);
            // Tab completes to "spawn " and then lists prefab names such as Troll.
            game.Run("key Tab");
            texts = Texts(game);
            Assert.Contains("spawn ", texts);
            Assert.Contains("Troll", texts);
            // The second Tab fills in a prefab, and Return runs the line, spawning one Boar.
            game.Run("key Tab");
            game.Run("key Return");
            Assert.Contains("Spawned 1 × Boar near you", Texts(game));
            game.Run("type foo");
            game.Run("key Return");
            Assert.Contains("'foo' is not a recognized command. Type 'help' to see a list of valid commands.", Texts(game));
            game.Run("type dr");
            // The typed "dr" is kept as a draft: Up recalls the last run line and Down brings the
            // draft back.
            game.Run("key UpArrow");
            Assert.Contains("foo", Texts(game));
            game.Run("key DownArrow");
            Assert.Contains("dr", Texts(game));
            game.Run("key ctrl+Return");
            // After ctrl+Return nothing is drawn. The next start's Up key still gives "dr", so it
            // survived the restart.
            Assert.Empty(Texts(game));

            game = new HostGame(_game, 1920, 1080);
            game.Run("key F1");
            Assert.Contains(Shell, Texts(game));
            game.Run("key UpArrow");
            Assert.Contains("dr", Texts(game));
            // The first Escape closes only the console, the second closes the window.
            game.Run("key Escape");
            texts = Texts(game);
            Assert.Contains("Hugin's Desk", texts);
            Assert.DoesNotContain(Shell, texts);
            game.Run("key Escape");
            Assert.Empty(Texts(game));

            // Over a page with fields the console takes the keys once opened, and gives them up when closed.
            game.Run("key F1");
            Click(game, "Forge Tweaks");
            game.Run("key ctrl+BackQuote");
            // The opened console takes this key, so it joins the recalled "dr" instead of a page
            // field.
            game.Run("type x");
            Assert.Contains("drx", Texts(game));
            game.Run("key ctrl+BackQuote");
            game.Run("type 7");
            Click(game, "Console");
            game.Run("key Escape");
            game.Run("type 8");
            // The 7 and 8 typed after closing the console changed no field, since the 50 is still
            // shown.
            Assert.Contains("50", Texts(game));
            // The spotlight, closed over the console, gives the keys back to it.
            foreach (string line in new[] { "key ctrl+BackQuote", "key BackQuote", "key BackQuote", "type q" }) game.Run(line);
            Assert.Contains("drxq", Texts(game));
        }
    }

    /// <summary>The console's rules: hints, history, plain output and the command scope.</summary>
    public class ConsoleRuleTests
    {
        [Fact]
        public void MatchPutsCommandsStartingWithTheQueryFirstThenTheRestByName()
        {
            var commands = new[] { ("killall", "Kills spawned creatures"), ("aspect", null), ("help", "Shows commands"), ("spectate", ""), ("Spawn", "Spawns a creature") }
                .Select(c => new RuneCommandHint { Command = c.Item1, Description = c.Item2 }).ToList();
            // The query is trimmed and case is ignored. Spawn and spectate start with "sp" and
            // come first, by name; aspect and killall only contain it, killall through its
            // description. help matches neither.
            Assert.Equal(new[] { "Spawn", "spectate", "aspect", "killall" }, RuneConsoleLogic.Match(commands, " sP ").Select(c => c.Command));
            // The limit of 2 keeps only the first two matches.
            Assert.Equal(new[] { "Spawn", "spectate" }, RuneConsoleLogic.Match(commands, "sp", 2).Select(c => c.Command));
        }

        [Fact]
        public void HistoryMovesRepeatsToTheEndAndKeepsTheNewestHundredCutLines()
        {
            var history = new List<string>();
            // Lines are trimmed and blank or null ones skipped. The repeated "a" moves to the end
            // instead of appearing twice.
            foreach (string line in new[] { "a", " b ", " ", null, "a" }) RuneConsoleLogic.AddHistory(history, line);
            Assert.Equal(new[] { "b", "a" }, history);
            string longLine = new string('x', 3000);
            RuneConsoleLogic.AddHistory(history, longLine);
            RuneConsoleLogic.AddHistory(history, longLine);
            // Lines are cut to 2048 characters, and the repeat of the cut line is not added again.
            Assert.Equal(new[] { "b", "a", longLine.Substring(0, 2048) }, history);
            for (int i = 0; i < 150; i++) RuneConsoleLogic.AddHistory(history, "c" + i);
            Assert.Equal(100, history.Count);
            // 153 entries pass through a cap of 100, so the oldest kept is c50.
            Assert.Equal("c50", history[0]);
        }

        [Theory]
        [InlineData("<color=#FFCC00>Spawned</color> <b>near you</b>", "Spawned near you")]
        [InlineData("<SIZE=20><i>big</i></size><color=\"red\">x</color>", "bigx")]
        [InlineData("hd_pov_affix <Stat> <form> a < b", "hd_pov_affix <Stat> <form> a < b")]
        [InlineData(null, "")]
        public void PlainRemovesOnlyRichTextTags(string text, string plain) => Assert.Equal(plain, RuneConsoleLogic.Plain(text));

        [Fact]
        public void CommandScopeNestsAndIsRestoredAfterAThrow()
        {
            RuneConsoleCommandScope.Run(() =>
            {
                RuneConsoleCommandScope.Run(() => { });
                // The inner Run ending does not clear the scope of the outer one still running.
                Assert.True(RuneConsoleCommandScope.IsActive);
            });
            Assert.False(RuneConsoleCommandScope.IsActive);
            Assert.Throws<InvalidOperationException>(() => RuneConsoleCommandScope.Run(() => throw new InvalidOperationException()));
            // The exception passes out of Run, and the scope is inactive again afterwards.
            Assert.False(RuneConsoleCommandScope.IsActive);
        }
    }
}
