using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Host;
using UnityEngine;
using Xunit;

namespace ConfigurationManager.Tests
{
    /// <summary>The help guide, through the plug-in as the host example drives it.</summary>
    public sealed class HelpTests : HostTest
    {
        // The window is centred at screen (223, 75) with scale 1: design (x, y) is screen (x + 223, y + 75).
        [Fact]
        public void HelpOpensOverTheWindowScrollsItsTopicsAndClosesFirstOnEsc()
        {
            var game = new HostGame(_game, 1920, 1080);
            game.Run("key F1");
            game.Run("click 1500 118");
            var texts = Texts(game);
            foreach (string text in new[] { "Essentials", "Undo & editing", "Tabs", "Profiles", "Open or close the window", "Find a setting", "Got it" })
                Assert.Contains(text, texts);
            // A press on the guide over the window's mod-list button neither reaches it nor shows its tip.
            game.Run("click 443 193");
            Assert.DoesNotContain("Mod list", Texts(game));

            game.Run("click 531 416");
            texts = Texts(game);
            Assert.Contains("Create a tab", texts);
            Assert.DoesNotContain("Open or close the window", texts);
            game.Run("wheel 1080 607 0 3");
            Assert.DoesNotContain("Create a tab", Texts(game));
            game.Run("key End");
            texts = Texts(game);
            Assert.Contains("Reorder tabs", texts);
            // The note's last line ends inside the viewport (bottom at design 785), and more wheel moves nothing.
            Rect last = Where(game, "closing the window and restarting the game.");
            Assert.InRange(last.yMax, 785 + 75 - 40, 785 + 75);
            game.Run("wheel 1080 607 0 30");
            Assert.Equal(last.y, Where(game, "closing the window and restarting the game.").y);

            // The console's key does not reach the window under the guide.
            game.Run("key ctrl+BackQuote");
            game.Run("key Escape");
            texts = Texts(game);
            Assert.DoesNotContain("Enter to run · Tab to complete · ↑↓ history", texts);
            Assert.Contains("Hugin's Desk", texts);
            Assert.Contains("Mods", texts);
            Assert.DoesNotContain("Got it", texts);
            game.Run("key Escape");
            Assert.Empty(Texts(game));

            File.WriteAllText(Path.Combine(_game, "BepInEx", "config", ConfigurationManager.GUID + ".cfg"), "[General]\nLanguage = ru\n");
            game = new HostGame(_game, 1920, 1080);
            game.Run("key F1");
            game.Run("click 1500 118");
            texts = Texts(game);
            foreach (string text in new[] { "Управление и возможности", "Основное", "Вкладки", "Открыть или закрыть окно", "Понятно" })
                Assert.Contains(text, texts);
        }
    }
}
