/*
 * Checks editing through row controls by clicking points of rows in a HostGame and reading the
 * saved config file back from disk. It covers toggles, text and number fields, key capture,
 * sliders, reset, help, favourites, locked values and a plugin with a null property. The other
 * tests check each rule on its own: parsing, the undo history with merged gestures and guarded
 * undo, shortcut resolving, glossary notes and identities.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using BepInEx;
using Host;
using RuneConfig.Presentation;
using UnityEngine;
using Xunit;

namespace ConfigurationManager.Tests
{
    /// <summary>Job 4: editing settings through their row's controls, and the rules every write rests on.</summary>
    public sealed class EditTests : HostTest
    {
        /// <summary>
        /// A plugin whose text property starts as null, added near the end of the first test.
        /// </summary>
        [BepInPlugin("test.note", "Note Mod", "1.0.0")]
        public class NoteMod : BaseUnityPlugin { [Description("Free text.")] public string Note { get; set; } }

        /// <summary>Runs a command at a point of a row, dx design units right of its title's left edge.</summary>
        private static void AtRow(HostGame game, string command, string title, float dx, float dx2 = 0)
        {
            // The last drawn string with the title is used; a missing title makes Last throw.
            Rect at = FrameDriver.Texts.Last(t => t.Text == title).Rect;
            // {0} is dx right of the title and {2} is dx2 right of it; {1} is 25 units below the
            // title's top.
            game.Run(string.Format(CultureInfo.InvariantCulture, command, at.x + dx, at.y + 25, at.x + dx2));
        }

        /// <summary>
        /// Reads the line for key from the saved file, so assertions check what was written to
        /// disk.
        /// </summary>
        private string Cfg(string key) => File.ReadAllLines(Path.Combine(_game, "BepInEx", "config", "sample.forgetweaks.cfg")).First(l => l.StartsWith(key + " = "));

        [Fact]
        public void RowControlsWriteThroughOneUndoHistory()
        {
            var game = new HostGame(_game, 1920, 1080);
            game.Run("key F1");
            AtRow(game, "click {0} {1}", "Forge Tweaks", 4);
            // The control 560 units right of Enabled flips it, and the change is saved at once.
            AtRow(game, "click {0} {1}", "Enabled", 560);
            Assert.Equal("Enabled = false", Cfg("Enabled"));
            game.Run("key ctrl+Z");
            Assert.Equal("Enabled = true", Cfg("Enabled"));
            // Undo writes the old value back to the file and reports it.
            Assert.Contains("Change undone.", Texts(game));
            game.Run("key ctrl+Y");
            Assert.Equal("Enabled = false", Cfg("Enabled"));

            AtRow(game, "click {0} {1}", "Stack size", 711);
            // Two backspaces clear "50" before 75 is typed and committed by Return.
            foreach (string line in new[] { "key Backspace", "key Backspace", "type 75", "key Return" }) game.Run(line);
            Assert.Equal("Stack size = 75", Cfg("Stack size"));
            AtRow(game, "click {0} {1}", "Stack size", 711);
            foreach (string line in new[] { "type abc", "key Return" }) game.Run(line);
            Assert.Equal("Stack size = 75", Cfg("Stack size"));
            // Typing appends to the 75 already in the field; the result is refused and the old
            // value kept.
            Assert.Contains("The entry \"75abc\" was refused; the value is kept.", Texts(game));
            // A press on an empty area ends typing, a drag of the window by it does not; right Cmd alone does not end a key capture.
            AtRow(game, "click {0} {1}", "Greeting", 600);
            game.Run("type !");
            AtRow(game, "drag {0} {1} {2} {1}", "Enabled", 100, 140);
            game.Run("type ?");
            AtRow(game, "drag {0} {1} {2} {1}", "Enabled", 100, 60);
            AtRow(game, "click {0} {1}", "Enabled", 100);
            // Greeting started as "Well met"; both "!" and "?" landed because the window drag did
            // not end typing.
            Assert.Equal("Greeting = Well met!?", Cfg("Greeting"));
            AtRow(game, "click {0} {1}", "Repair all", 560);
            foreach (string line in new[] { "key RightCommand", "key Escape" }) game.Run(line);
            // The capture started at 560 ends on Escape without change, and RightCommand alone did
            // not end it.
            Assert.Equal("Repair all = R + LeftControl", Cfg("Repair all"));
            // A press on another mod ends a waiting key capture: the next key is that page's.
            AtRow(game, "click {0} {1}", "Repair all", 560);
            Click(game, "Raven Maps");
            game.Run("key ctrl+F");
            Click(game, "Forge Tweaks");
            Assert.Equal("Repair all = R + LeftControl", Cfg("Repair all"));

            // A slider drag from 460 to 560; one ctrl+Z fully undoes it, so the drag is a single
            // step.
            AtRow(game, "drag {0} {1} {2} {1}", "Repair cost multiplier", 460, 560);
            Assert.NotEqual("Repair cost multiplier = 1", Cfg("Repair cost multiplier"));
            game.Run("key ctrl+Z");
            Assert.Equal("Repair cost multiplier = 1", Cfg("Repair cost multiplier"));

            // The control at 866 puts Stack size back to 50 from 75.
            AtRow(game, "click {0} {1}", "Stack size", 866);
            Assert.Equal("Stack size = 50", Cfg("Stack size"));
            // The control at 777 shows the setting's description and range; Escape then closes it.
            AtRow(game, "click {0} {1}", "Repair cost multiplier", 777);
            var texts = Texts(game);
            Assert.Contains("Multiplier — 1 keeps the original value; 2 doubles it.", texts);
            Assert.Contains("Range: 0 – 5", texts);
            game.Run("key Escape");
            // The control at 814 is the one that puts the row in Favourites, as the restart below
            // shows.
            AtRow(game, "click {0} {1}", "Repair cost multiplier", 814);
            // Rows scrolled out above the focused field do not pass its keys to the field below.
            AtRow(game, "click {0} {1}", "Greeting", 600);
            foreach (string line in new[] { "type X", "wheel 1000 600 0 4", "type Y", "key Return" }) game.Run(line);
            // X and Y both land in Greeting after the wheel scroll, and Return commits them.
            Assert.Equal("Greeting = Well met!?XY", Cfg("Greeting"));
            game = new HostGame(_game, 1920, 1080);
            game.Run("key F1");
            AtRow(game, "click {0} {1}", "Favourites", 4);
            Assert.Contains("Repair cost multiplier", Texts(game));
            Assert.DoesNotContain("Stack size", Texts(game));
            // A text property that holds null is shown empty, and drawing it writes nothing.
            var note = new GameObject("Note Mod").AddComponent<NoteMod>();
            // F1 twice closes and reopens the window, after which the new Note Mod is listed.
            game.Run("key F1");
            game.Run("key F1");
            AtRow(game, "click {0} {1}", "Note Mod", 4);
            Assert.Contains("Free text.", Texts(game));
            Assert.Null(note.Note);
        }

        [Fact]
        public void LockedSettingTakesNoWriteFromAnyPath()
        {
            var game = new HostGame(_game, 1920, 1080);
            game.Run("key F1");
            AtRow(game, "click {0} {1}", "Forge Tweaks", 4);
            // Opens the Server section of Forge Tweaks, whose Server version is locked.
            AtRow(game, "click {0} {1}", "Server", 4);
            AtRow(game, "click {0} {1}", "Server version", 600);
            foreach (string line in new[] { "type 1", "key Return" }) game.Run(line);
            // Neither the typed entry nor the reset control at 866 changes the saved value.
            AtRow(game, "click {0} {1}", "Server version", 866);
            Assert.Equal("Server version = 0.217.46", Cfg("Server version"));
            Assert.Contains("0.217.46", Texts(game));
        }

        [Fact]
        public void ValueParserTakesOnlyFiniteInRangeNumbers()
        {
            // A comma is taken as the decimal separator, giving 1.5.
            Assert.True(RuneValueParser.TryParse("1,5", typeof(float), out object half));
            Assert.Equal(1.5f, half);
            Assert.True(RuneValueParser.TryParse(" -7 ", typeof(int), out object minus));
            Assert.Equal(-7, minus);
            // Rejected, in order: a fraction for int, 300 beyond byte, NaN, an overflow to
            // infinity, an empty string, and two characters for char.
            foreach (var (text, type) in new[] { ("1.0", typeof(int)), ("300", typeof(byte)), ("NaN", typeof(double)), ("1e999", typeof(double)), ("", typeof(int)), ("ab", typeof(char)) })
                Assert.False(RuneValueParser.TryParse(text, type, out _), text);
            Assert.True(RuneValueParser.TryParse(null, typeof(string), out object empty));
            Assert.Equal("", empty);
            // An enum value of -1 reads as all 64 bits set; FileShare.Delete reads as 4.
            Assert.Equal(ulong.MaxValue, RuneEnumBits.Read((System.IO.FileShare)(-1)));
            Assert.Equal(4UL, RuneEnumBits.Read(System.IO.FileShare.Delete));
        }

        [Fact]
        public void HistoryMergesAGestureKeepsItsCapacityAndGuardsEveryUndo()
        {
            var a = new object[] { 5 };
            var history = new RuneEditHistory<object[]>(2);
            // The two records on one target with no gesture between them merge into a single 5→7
            // entry.
            history.Record(a, 5, 6);
            history.Record(a, 6, 7);
            Assert.Equal(1, history.UndoCount);
            // Going back to 5 cancels the merged entry.
            history.Record(a, 7, 5);
            Assert.Equal(0, history.UndoCount);
            // This record is refused and returns false.
            Assert.False(history.Record(a, new List<int>(), 1));
            foreach (int step in new[] { 1, 2, 3 }) { history.BeginGesture(); history.Record(a, step - 1, step); }
            // Three gestures over a capacity of 2 keep the newest two, 1→2 and 2→3.
            Assert.Equal(2, history.UndoCount);
            a[0] = 3;
            Func<object[], bool> free = s => true;
            Func<object[], object> read = s => s[0];
            Action<object[], object> write = (s, v) => s[0] = v;
            // Undo steps the value down from 3 to 2 and then to 1, after which the history is
            // empty.
            Assert.Equal(RuneUndoResult.Applied, history.Undo(free, read, write));
            Assert.Equal(RuneUndoResult.Applied, history.Undo(free, read, write));
            Assert.Equal(1, a[0]);
            Assert.Equal(RuneUndoResult.Empty, history.Undo(free, read, write));
            // A target the check calls not free gives Locked and no write.
            Assert.Equal(RuneUndoResult.Locked, history.Redo(s => false, read, write));
            a[0] = 9;
            // The value 9 is not the 1 the redo expects, so it gives Conflict.
            Assert.Equal(RuneUndoResult.Conflict, history.Redo(free, read, write));
            a[0] = 1;
            // A writer that changes nothing gives Rejected.
            Assert.Equal(RuneUndoResult.Rejected, history.Redo(free, read, (s, v) => { }));
            // A new record clears every redo entry.
            history.Record(a, 1, 4);
            Assert.Equal(0, history.RedoCount);
        }

        [Fact]
        public void ShortcutsGlossaryAndIdentityFollowTheirRules()
        {
            // The flags are given by position. 'z' with the first flag undoes, and 'Z' with the
            // second and third redoes, as does 'y' with the first.
            Assert.Equal(RuneEditAction.Undo, RuneEditShortcuts.Resolve('z', true, false, false, false, false, false, false));
            Assert.Equal(RuneEditAction.Redo, RuneEditShortcuts.Resolve('Z', false, true, true, false, false, false, false));
            Assert.Equal(RuneEditAction.Redo, RuneEditShortcuts.Resolve('y', true, false, false, false, false, false, false));
            // 'y' with the third flag as well, or 'z' with the fourth, sixth or seventh flag set,
            // resolves to nothing.
            Assert.Equal(RuneEditAction.None, RuneEditShortcuts.Resolve('y', true, false, true, false, false, false, false));
            Assert.Equal(RuneEditAction.None, RuneEditShortcuts.Resolve('z', true, false, false, true, false, false, false));
            Assert.Equal(RuneEditAction.None, RuneEditShortcuts.Resolve('z', true, false, false, false, false, true, false));
            Assert.Equal(RuneEditAction.None, RuneEditShortcuts.Resolve('z', true, false, false, false, false, false, true));
            // Control names starting with RuneHex count as text fields; RuneToggle ones do not.
            Assert.True(RuneEditShortcuts.IsTextControl("RuneHex:1:a0:0:"));
            Assert.False(RuneEditShortcuts.IsTextControl("RuneToggle:1:a0:0:"));

            string notes = RuneGlossary.Explain("Stamina cooldown multiplier radius", false);
            // Three notes, each after a blank line: cooldown, multiplier and radius. Stamina gets
            // none.
            Assert.Equal(3, notes.Split(new[] { "\n\n" }, StringSplitOptions.RemoveEmptyEntries).Length);
            Assert.StartsWith("\n\nCooldown", notes);
            Assert.Contains("Множитель", RuneGlossary.Explain("множитель урона", true));
            // The plural "multipliers" gets no note.
            Assert.Equal("", RuneGlossary.Explain("multipliers", false));

            // Splitting the same letters differently between the parts gives different identities.
            Assert.NotEqual(RuneIdentity.Create("a", "bc", "d"), RuneIdentity.Create("ab", "c", "d"));
            // Null and empty parts give the same identity.
            Assert.Equal(RuneIdentity.Create(null, "", null), RuneIdentity.Create("", null, ""));
        }
    }
}
