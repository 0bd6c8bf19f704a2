using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Host;
using UnityEngine;
using Xunit;

// The engine stand-in is one static world, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ConfigurationManager.Tests
{
    /// <summary>The jobs, through the plug-in as the host example starts and drives it.</summary>
    public sealed class WindowTests : HostTest
    {
        [Fact]
        public void KeyShowsTheWindowAndEscHidesIt()
        {
            var game = new HostGame(_game, 1920, 1080);
            var shown = new List<bool>();
            game.Plugin.DisplayingWindowChanged += (sender, e) => shown.Add(e.NewValue);

            game.Run("key F1");
            var texts = Texts(game);
            foreach (string text in new[] { "Hugin's Desk", "Settings", "Help", "Mods", "SECTIONS", "Transparency", "12%", "Character controls locked" })
                Assert.Contains(text, texts);
            game.Run("key Escape");
            Assert.Empty(Texts(game));
            Assert.Equal(new[] { true, false }, shown);
            // A key capture ends with the window: the key that opens it again is not taken.
            game.Run("key F1");
            Click(game, "Forge Tweaks");
            Click(game, "R + LeftControl");
            game.Run("click 1900 1060");
            game.Run("key F1");
            Assert.Contains("R + LeftControl", Texts(game));
            // The mod picker shows no tip of the window under it, and Esc on it gives the keys back.
            game.Run("key ctrl+T");
            game.Run("move 1550 262");
            Assert.DoesNotContain("Search the mod sites", Texts(game));
            game.Run("key Escape");
            game.Run("key ctrl+Z");
            Assert.Contains("Nothing to undo.", Texts(game));
            // A press on a field cut short by Esc leaves no grab behind: a press outside closes the reopened window.
            foreach (string line in new[] { "press 600 120", "key Escape", "release 600 120", "key F1", "click 1900 1060" }) game.Run(line);
            Assert.Empty(Texts(game));
        }

        [Fact]
        public void RussianSettingTranslatesTheChrome()
        {
            Directory.CreateDirectory(Path.Combine(_game, "BepInEx", "config"));
            File.WriteAllText(Path.Combine(_game, "BepInEx", "config", ConfigurationManager.GUID + ".cfg"), "[General]\nLanguage = ru\n");
            var game = new HostGame(_game, 1920, 1080);

            game.Run("key F1");
            var texts = Texts(game);
            Assert.Contains("Настройки", texts);
            Assert.Contains("Моды", texts);
            Assert.DoesNotContain("Settings", texts);
        }

        [Fact]
        public void GameReadsNoInputWhileOpenNorWhileTheButtonOfAnOutsidePressIsHeld()
        {
            var game = new HostGame(_game, 1920, 1080);
            game.Run("key F1");
            FrameDriver.KeyDown(KeyCode.W);
            FrameDriver.Frame();
            Assert.False(ZInput.GetButton("Forward"));

            game.Run("press 1900 1060");
            Assert.Empty(Texts(game));
            game.Run("wait 0.2");
            Assert.True(Input.GetMouseButton(0));
            Assert.False(ZInput.GetMouseButton(0));
            Assert.False(ZInput.GetButton("Forward"));
            game.Run("release 1900 1060");
            game.Run("wait 0.05");
            Assert.True(ZInput.GetButton("Forward"));
            game.Run("press 1900 1060");
            Assert.True(ZInput.GetMouseButton(0));
        }

        /// <summary>Clicks a point of the window's design space, through the window's place and scale on screen.</summary>
        private static List<string> Click(HostGame game, float x, float y, float scale = 1f)
        {
            // The title is drawn at (65, 33) of the window.
            Rect title = Where(game, "Hugin's Desk");
            return game.Run(string.Format(CultureInfo.InvariantCulture, "click {0} {1}", title.x + (x - 65) * scale, title.y + (y - 33) * scale));
        }

        [Fact]
        public void WindowIsDraggedScaledCollapsedAndTintedAcrossStarts()
        {
            var game = new HostGame(_game, 1920, 1080);
            game.Run("key F1");
            Rect title = Where(game, "Hugin's Desk");
            // From the header's drag handle, 100 px right and 50 down.
            game.Run(string.Format(CultureInfo.InvariantCulture, "drag {0} {1} {2} {3}", title.x + 211, title.y + 2, title.x + 311, title.y + 52));
            Assert.Equal(title.x + 100, Where(game, "Hugin's Desk").x, 1);
            Assert.Equal(title.y + 50, Where(game, "Hugin's Desk").y, 1);
            // A drag cut short by Esc keeps the place it reached at the next start.
            foreach (string line in new[] { "press {0} {1}", "move {2} {1}", "key Escape", "release {2} {1}", "key F1" })
                game.Run(string.Format(CultureInfo.InvariantCulture, line, title.x + 311, title.y + 52, title.x + 331));
            // A write from the setting's own row tints the window at once.
            Click(game, "Settings");
            Rect row = FrameDriver.Texts.Last(t => t.Text == "Transparency").Rect;
            game.Run(string.Format(CultureInfo.InvariantCulture, "click {0} {1}", row.x + 711, row.y + 25));
            foreach (string line in new[] { "key Backspace", "key Backspace", "type 30", "key Return" }) game.Run(line);
            Assert.Contains("30%", Texts(game));
            Click(game, 236, 118);
            Assert.DoesNotContain("Mods", Texts(game));
            Click(game, 1039, 888);
            Assert.Contains("40%", Texts(game));
            game.Run("key RightArrow");
            Assert.Contains("41%", Texts(game));
            Assert.Contains("opened https://discord.gg/placeholder", Click(game, 1420, 889));
            // A slider press cut short by Esc keeps its value at the next start too.
            Rect at = Where(game, "Hugin's Desk");
            foreach (string line in new[] { "press {0} {1}", "key Escape", "release {0} {1}" })
                game.Run(string.Format(CultureInfo.InvariantCulture, line, at.x + 1010, at.y + 855));

            game = new HostGame(_game, 1920, 1080);
            game.Run("key F1");
            var texts = Texts(game);
            Assert.Equal(title.x + 120, Where(game, "Hugin's Desk").x, 1);
            Assert.DoesNotContain("Mods", texts);
            Assert.Contains("60%", texts);
            Click(game, 1193, 888);
            Assert.Contains("12%", Texts(game));

            game = new HostGame(_game, 1280, 720);
            game.Run("key F1");
            Assert.All(FrameDriver.Texts, t => Assert.True(t.Rect.xMax <= 1280 && t.Rect.yMax <= 720, t.Text));
            Click(game, 1421, 43, RuneConfig.Presentation.RuneGeometry.Fit(1280, 720));
            Assert.Empty(Texts(game));
        }
    }
}
