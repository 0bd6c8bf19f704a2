/*
 * Checks the mod browser end to end by driving a HostGame with text commands (keys, clicks, wheel
 * steps, drags, typing) and asserting on the strings drawn afterwards. It also checks the tab
 * history, tab set, workspace file and swipe gesture directly, with no game. The first test builds
 * a second HostGame on the same _game folder, so anything the first one saved there must show up
 * after the restart: open tabs, their order and a typed search.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Host;
using RuneConfig.Presentation;
using UnityEngine;
using Xunit;

namespace ConfigurationManager.Tests
{
    /// <summary>Job 3: browsing the settings of every mod, and the tab and workspace rules it rests on.</summary>
    public sealed class BrowseTests : HostTest
    {
        [Fact]
        public void ModsOpenInTabsWithSectionsSearchAndHistoryThatReturnAtTheNextStart()
        {
            // The click, wheel and drag coordinates below are chosen for this 1920×1080 size.
            var game = new HostGame(_game, 1920, 1080);
            game.Run("key F1");
            // The first drawn string is skipped, so the title must appear somewhere after it.
            Assert.Contains("Hugin's Desk", Texts(game).Skip(1));
            // Favourites as the first tab has no page before it.
            Click(game, "Favourites");
            // alt+LeftArrow is Back. Favourites has no earlier page, so nothing changes and no mod
            // version string appears.
            game.Run("key alt+LeftArrow");
            Assert.DoesNotContain("v1.0.0", Texts(game));
            // ctrl+W closes the tab that is shown.
            game.Run("key ctrl+W");
            Click(game, "Forge Tweaks");
            Assert.Contains("Items per stack.", Texts(game));
            // Back by its button or by a sideways swipe shows the page where it was scrolled.
            game.Run("wheel 1100 600 0 5");
            float scrolled = Where(game, "Enabled").y;
            Click(game, "Raven Maps");
            // This point is where the Back button is hit.
            game.Run("click 539 196");
            Assert.Equal(scrolled, Where(game, "Enabled").y);
            Click(game, "Raven Maps");
            // A horizontal wheel of -20 is the sideways swipe that goes back.
            game.Run("wheel 1100 600 -20 0");
            Assert.Equal(scrolled, Where(game, "Enabled").y);
            // Scrolls back to the top before the section filter is used.
            game.Run("wheel 1100 600 0 -5");
            // Choosing a section hides rows of other sections, so Stack size is absent under
            // Mining and again under Crafting.
            Click(game, "Mining");
            var texts = Texts(game);
            Assert.Contains("Ore dropped per rock.", texts);
            Assert.DoesNotContain("Stack size", texts);
            Click(game, "All sections");
            Click(game, "Crafting");
            Assert.DoesNotContain("Stack size", Texts(game));

            // A ctrl-click opens Raven Maps in a new tab while Forge Tweaks stays shown; Ore yield
            // is still on screen.
            Click(game, "Raven Maps", "ctrl");
            Assert.Contains("Ore yield", Texts(game));
            // ctrl+Tab moves to the new Raven Maps tab.
            game.Run("key ctrl+Tab");
            Assert.Contains("Zoom cooldown", Texts(game));
            Click(game, "Settings");
            Assert.Contains("Language", Texts(game));
            // Back inside this tab leaves Settings and returns to Raven Maps.
            game.Run("key alt+LeftArrow");
            Assert.Contains("Zoom cooldown", Texts(game));
            game.Run("key ctrl+W");
            // Strings drawn above y 200 are taken as the tab strip, so Raven Maps must be gone
            // from it.
            Assert.DoesNotContain("Raven Maps", Texts(game).Where(t => FrameDriver.Texts.Any(d => d.Text == t && d.Rect.y < 200)));
            // ctrl+shift+T reopens the closed tab and ctrl+Alpha1 jumps to the first tab.
            game.Run("key ctrl+shift+T");
            game.Run("key ctrl+Alpha1");
            Click(game, "Crafting");
            game.Run("click 600 120");
            game.Run("type repair");
            // After typing "repair" in the search field, exactly these three rows starting with
            // "Repair " remain.
            Assert.Equal(new[] { "Repair all", "Repair cost multiplier", "Repair stations" }, Texts(game).Where(t => t.StartsWith("Repair ")).OrderBy(t => t));
            // Drags a tab from x 660 to x 900. The restart below expects Raven Maps left of Forge
            // Tweaks.
            game.Run("drag 660 195 900 195");

            // Same folder, new start: the search text, its results and the tab order must come
            // back.
            game = new HostGame(_game, 1920, 1080);
            game.Run("key F1");
            texts = Texts(game);
            Assert.Contains("repair", texts);
            Assert.Contains("Repair all", texts);
            Assert.Equal(new[] { "Raven Maps", "Forge Tweaks" }, FrameDriver.Texts.Where(t => (t.Text == "Forge Tweaks" || t.Text == "Raven Maps") && t.Rect.y < 200).OrderBy(t => t.Rect.x).Select(t => t.Text));
            // A tab press cut short by F1 leaves no tab drag behind: a slider drag after reopening moves no tab.
            foreach (string line in new[] { "press 700 200", "key F1", "release 700 200", "key F1", "drag 1227 463 1327 463" }) game.Run(line);
            Assert.Equal(new[] { "Raven Maps", "Forge Tweaks" }, FrameDriver.Texts.Where(t => (t.Text == "Forge Tweaks" || t.Text == "Raven Maps") && t.Rect.y < 200).OrderBy(t => t.Rect.x).Select(t => t.Text));
        }

        [Fact]
        public void TabHistoryIsABrowserHistoryOfAtMostFortyPages()
        {
            var tab = new RuneModTab { PluginGuid = "a", Title = "A" };
            // Remember makes the current page the first entry. Navigating to the same plugin then
            // adds nothing, so History stays at one entry.
            tab.Remember();
            tab.Navigate("a", "A");
            Assert.Single(tab.History);
            tab.ScrollY = 300;
            tab.Navigate("b", "B");
            // ScrollY 300 was stored with page a when leaving it, and Go(-1) restores it.
            Assert.True(tab.Go(-1));
            Assert.Equal(("a", 300f), (tab.PluginGuid, tab.ScrollY));
            // Navigating after going back drops the forward entry b, so nothing is left to go
            // forward to.
            tab.Navigate("c", "C");
            Assert.False(tab.CanGo(1));
            Assert.Equal(new[] { "a", "c" }, tab.History.Select(h => h.PluginGuid));
            // 52 pages pass through a history capped at 40. The oldest are dropped and the index
            // sits on the last entry, 39.
            for (int i = 0; i < 50; i++) tab.Navigate("m" + i, "M");
            Assert.Equal(40, tab.History.Count);
            Assert.Equal(39, tab.HistoryIndex);
            Assert.False(tab.Go(1));
        }

        [Fact]
        public void BrowserStateKeepsItsLimitsAndItsActiveTab()
        {
            var state = new RuneBrowserState();
            var a = state.Open("a", "A");
            // Opening a plugin that already has a tab returns that tab instead of a second one.
            Assert.Same(a, state.Open("a", "A"));
            var b = state.Open("b", "B");
            var c = state.Open("c", "C");
            state.Activate(b.Id);
            // Closing the active tab b activates c, the tab that followed it.
            state.Close(b.Id);
            Assert.Equal(c.Id, state.ActiveId);
            // Reopen returns the very tab object that was closed and makes it active.
            Assert.Same(b, state.Reopen());
            Assert.Equal(b.Id, state.ActiveId);
            // A move of -5 from index 1 is clamped to the first place and still counts as a move.
            Assert.True(state.Move(b.Id, -5));
            Assert.Equal(new[] { "b", "a", "c" }, state.Tabs.Select(t => t.PluginGuid));
            // Cycling back from the first tab wraps to the last one, c.
            state.Cycle(-1);
            Assert.Equal(c.Id, state.ActiveId);
            for (int i = 0; i < 20; i++) state.Close(state.Open("x" + i, "X").Id);
            // Twenty closes leave only the newest twelve in Closed.
            Assert.Equal(12, state.Closed.Count);
            while (state.Tabs.Count < 128) state.Open("y" + state.Tabs.Count, "Y");
            // At 128 tabs both Open and Reopen give null instead of adding a tab.
            Assert.Null(state.Open("z", "Z"));
            Assert.Null(state.Reopen());
        }

        [Fact]
        public void WorkspaceIsNormalizedAndFallsBackToItsBackup()
        {
            var state = new RuneBrowserState { ActiveId = "gone", StripScroll = float.NaN };
            state.Tabs.Add(new RuneModTab { Id = "same", PluginGuid = "a", HistoryIndex = 9, History = { new RuneTabPage { PluginGuid = "a" } } });
            state.Tabs.Add(new RuneModTab { Id = "same", PluginGuid = "b" });
            state.Tabs.Add(new RuneModTab { PluginGuid = " " });
            // The blank plugin tab is dropped and the duplicate Id is renamed. HistoryIndex 9 over
            // one page becomes 0, NaN scroll becomes 0, and the unknown ActiveId falls to the
            // first tab.
            state.Normalize();
            Assert.Equal(2, state.Tabs.Count);
            Assert.NotEqual(state.Tabs[0].Id, state.Tabs[1].Id);
            Assert.Equal((0, 0f), (state.Tabs[0].HistoryIndex, state.StripScroll));
            Assert.Equal(state.Tabs[0].Id, state.ActiveId);
            // A schema number other than the one this code knows makes Normalize throw.
            Assert.Throws<InvalidOperationException>(() => new RuneBrowserState { Schema = 2 }.Normalize());

            Directory.CreateDirectory(_game);
            string path = Path.Combine(_game, "workspace.json");
            RuneWorkspaceStore.Save(path, state);
            // The second save keeps the first file as a backup. The damaged main file is then
            // replaced by it on load, giving back two tabs, not the empty state.
            RuneWorkspaceStore.Save(path, new RuneBrowserState());
            File.WriteAllText(path, "{ damaged");
            var loaded = RuneWorkspaceStore.Load(path, out string warning);
            Assert.Equal(2, loaded.Tabs.Count);
            Assert.Equal("Recovered workspace from backup.", warning);
        }

        [Fact]
        public void HorizontalSwipeGivesOneDirectionPerGesture()
        {
            var swipe = new RuneHistoryGesture();
            // Feed takes the horizontal and vertical delta and the time. Small and diagonal moves
            // give nothing yet; by the third call the total is enough for direction 1.
            Assert.Equal(0, swipe.Feed(5, 0, 0f));
            Assert.Equal(0, swipe.Feed(3, 4, 0.05f));
            Assert.Equal(1, swipe.Feed(5, 0, 0.1f));
            // A large move back in the same gesture gives 0: a gesture yields one direction only.
            Assert.Equal(0, swipe.Feed(-30, 0, 0.2f));
            // After a 0.3 s pause a new gesture begins, so this move gives -1.
            Assert.Equal(-1, swipe.Feed(-10, 0, 0.5f));
        }
    }
}
