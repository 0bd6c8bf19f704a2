/*
 * Drives the hosted game with key presses, typed text and clicks to create, switch between and
 * restore profiles, checking both the rendered texts and the plugin's config file. The tests that
 * follow call RuneProfileEngine, RuneProfileLibrary and RuneProfileStore directly. Fake settings
 * stand in for config entries so that every plan and apply outcome can be produced. The library
 * tests cover names, limits and references, and the store tests cover saving, backups and recovery
 * from damaged files.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using BepInEx.Bootstrap;
using BepInEx.Configuration;
using Host;
using RuneConfig;
using UnityEngine;
using Xunit;

namespace ConfigurationManager.Tests
{
    /// <summary>Job 6: profiles, and the engine, library and store rules they rest on.</summary>
    public sealed class ProfileTests : HostTest
    {
        /// <summary>
        /// Opens the menu under the given header, picks + Create, types the name and confirms with
        /// Return. The header is Profiles while no profile is active and the active profile's name
        /// afterwards, which is how the test below calls it.
        /// </summary>
        private static void Create(HostGame game, string header, string name)
        {
            Texts(game);
            Click(game, header);
            Texts(game);
            Click(game, "+ Create");
            game.Run("type " + name);
            game.Run("key Return");
        }

        [Fact]
        public void ProfileIsCreatedSwitchedBackAndRestored()
        {
            var game = new HostGame(_game, 1920, 1080);
            // The Stack size entry of the sample plugin, read and written directly so that the
            // test can diverge from a profile and then check what a switch restores.
            ConfigEntryBase stack = Chainloader.PluginInfos["sample.forgetweaks"].Instance.Config.First(p => p.Key.Key == "Stack size").Value;
            game.Run("key F1");
            Create(game, "Profiles", "Hard");
            Assert.Contains("Hard", Texts(game));
            // The name differs only in case from Hard, which the library treats as taken (see the
            // HARD case in the library test).
            Create(game, "Hard", "hard");
            Assert.Contains("A profile with this name already exists.", Texts(game));
            game.Run("key Escape");

            // Changing the value after Hard has captured it makes the active profile differ from
            // the live settings, which the menu marks with a bullet after the name.
            stack.BoxedValue = 77;
            Click(game, "Hard");
            Assert.Contains("Hard •", Texts(game));
            game.Run("key Escape");
            // Easy is created while Stack size is 77, so switching to Hard below restores 50 and
            // counts exactly one of the twelve values as applied.
            Create(game, "Hard", "Easy");
            Click(game, "Easy");
            Texts(game);
            Click(game, "Hard");
            Assert.Equal(50, stack.BoxedValue);
            Assert.Contains("Stack size = 50", File.ReadAllText(Path.Combine(_game, "BepInEx", "config", "sample.forgetweaks.cfg")));
            Assert.Contains("Hard: Unchanged 11 · Applied 1", Texts(game));

            // Manage offers the state saved before the last switch. Restoring it brings back 77
            // and leaves Easy showing as the header again, so the recovery also puts back the
            // previously active profile.
            Click(game, "Hard");
            Texts(game);
            Click(game, "Manage");
            Texts(game);
            Click(game, "Before last switch");
            Assert.Equal(77, stack.BoxedValue);
            game.Run("key Escape");
            var texts = Texts(game);
            Assert.Contains("Easy", texts);
            Assert.DoesNotContain("Hard", texts);

            // A key capture left waiting under the name form takes none of its keys.
            Click(game, "Forge Tweaks");
            Texts(game);
            Click(game, "R + LeftControl");
            Create(game, "Easy", "Keyed");
            // The name form is gone and Repair all keeps its binding, so Return and the typed
            // letters went to the form and not to the capture.
            Assert.DoesNotContain("New profile", Texts(game));
            Assert.Equal("R + LeftControl", Chainloader.PluginInfos["sample.forgetweaks"].Instance.Config.First(p => p.Key.Key == "Repair all").Value.GetSerializedValue());
        }

        /// <summary>
        /// Read returns Value, and Locked makes CanWrite false. Store maps the written text to what
        /// the setting keeps, so the clamped case keeps 10 whatever is written.
        /// </summary>
        private sealed class FakeSetting
        {
            internal string Value;
            internal bool Locked;
            internal Func<string, string> Store = v => v;
        }

        /// <summary>
        /// Normalize trims the text and parses it as an invariant int, so " 5" normalizes to "5"
        /// and "x" throws, which the engine reports as Invalid.
        /// </summary>
        private static RuneProfileBinding Bind(string key, FakeSetting setting) => new RuneProfileBinding
        {
            Metadata = new RuneProfileValue { Guid = "g", Section = "s", Key = key, Type = "Int32" },
            Read = () => setting.Value,
            CanWrite = () => !setting.Locked,
            Normalize = text => int.Parse(text.Trim(), CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture),
            Write = text => setting.Value = setting.Store(text)
        };

        private static RuneProfileValue Value(string key, string value, string type = "Int32") => new RuneProfileValue { Guid = "g", Section = "s", Key = key, Type = type, Value = value };

        [Fact]
        public void PlanAndApplyGiveEachOutcomeAndDirtyIgnoresOnlyUnchangedAndUnbound()
        {
            var same = new FakeSetting { Value = "5" };
            var ready = new FakeSetting { Value = "1" };
            var clamped = new FakeSetting { Value = "1", Store = v => "10" };
            var moved = new FakeSetting { Value = "1" };
            var locked = new FakeSetting { Value = "1", Locked = true };
            var bindings = new[] { Bind("same", same), Bind("ready", ready), Bind("clamped", clamped), Bind("moved", moved), Bind("locked", locked), Bind("typed", new FakeSetting { Value = "1" }) }
                .ToDictionary(b => b.Metadata.Identity());
            // Each value gives one step, in order, even when a key repeats (ready appears twice).
            // " 5" equals the current 5 after normalizing, so it is Unchanged. The typed value
            // declares Single against an Int32 binding, so it is Invalid. Gone has no binding, so
            // it is Missing.
            var steps = RuneProfileEngine.Plan(new[] { Value("same", " 5"), Value("ready", "2"), Value("clamped", "20"), Value("moved", "2"), Value("locked", "2"),
                Value("typed", "2", "Single"), Value("ready", "x"), Value("gone", "2") }, bindings);
            Assert.Equal(new[] { RuneProfileOutcome.Unchanged, RuneProfileOutcome.Ready, RuneProfileOutcome.Ready, RuneProfileOutcome.Ready, RuneProfileOutcome.Locked,
                RuneProfileOutcome.Invalid, RuneProfileOutcome.Invalid, RuneProfileOutcome.Missing }, steps.Select(s => s.Outcome));
            Assert.True(RuneProfileEngine.Dirty(steps));
            // Steps that are only Unchanged or Missing do not count as dirty. Any Ready step does.
            Assert.False(RuneProfileEngine.Dirty(new[] { steps[0], steps[7] }));

            // Moved changes after planning, so Apply finds it no longer holds the planned value
            // and reports a Conflict without writing.
            moved.Value = "3";
            RuneProfileEngine.Apply(steps);
            // Clamped was written but now holds 10 instead of 20, which gives PartialVerified
            // rather than Applied.
            Assert.Equal(new[] { RuneProfileOutcome.Applied, RuneProfileOutcome.PartialVerified, RuneProfileOutcome.Conflict }, steps.Skip(1).Take(3).Select(s => s.Outcome));
            Assert.Equal(new[] { "2", "10", "3", "1" }, new[] { ready, clamped, moved, locked }.Select(s => s.Value));
            // Binding b has no value to read, so Capture leaves it out and reports it through
            // skipped.
            Assert.Equal(new[] { "1" }, RuneProfileEngine.Capture(new[] { Bind("a", new FakeSetting { Value = "1" }), Bind("b", new FakeSetting()) }, out int skipped).Select(v => v.Value));
            Assert.Equal(1, skipped);
        }

        [Fact]
        public void LibraryChecksNamesAndLimitsAndKeepsReferencesValid()
        {
            var library = new RuneProfileLibrary();
            var values = new List<RuneProfileValue> { Value("b", "1"), Value("a", "1") };
            // The name is trimmed, and a new profile becomes active unless false is passed, as it
            // is for Easy below.
            RuneProfile hard = library.Create("  Hard ", values);
            values[0].Value = "9";
            Assert.Equal(("Hard", hard.Id, "1"), (hard.Name, library.ActiveId, hard.Values[0].Value));
            // Rejected names are empty ones, whitespace only, 49 characters (over the limit),
            // names containing a newline, and names that match an existing profile ignoring case.
            foreach (string name in new[] { "", "   ", new string('x', 49), "a\nb", "HARD" })
                Assert.Throws<ArgumentException>(() => library.Create(name, values));
            Assert.Throws<InvalidOperationException>(() => library.Create("Empty", new RuneProfileValue[0]));
            // Renaming a profile to a different casing of its own name is allowed. Taking another
            // profile's name is not.
            library.Rename(hard.Id, "hard");
            RuneProfile easy = library.Create("Easy", values, false);
            Assert.Equal(hard.Id, library.ActiveId);
            Assert.Throws<ArgumentException>(() => library.Rename(easy.Id, "Hard"));

            // Update replaces a, adds c and keeps b, with the values ordered by key. b still being
            // 1 here shows that Create copied the values instead of keeping the caller's list.
            library.Update(hard.Id, new[] { Value("a", "7"), Value("c", "3") });
            Assert.Equal(new[] { "a=7", "b=1", "c=3" }, hard.Values.Select(v => v.Key + "=" + v.Value));
            library.Recovery = new RuneProfileRecovery { PreviousActiveId = hard.Id };
            // Removing the active profile clears ActiveId and any recovery reference to it, so no
            // id is left pointing at a deleted profile.
            library.Remove(hard.Id);
            Assert.Null(library.ActiveId);
            Assert.Null(library.Recovery.PreviousActiveId);

            for (int i = library.Profiles.Count; i < 64; i++) library.Create("P" + i, values);
            // Easy already exists, yet InvalidOperationException is thrown rather than
            // ArgumentException, so the 64-profile limit is checked before the name.
            Assert.Throws<InvalidOperationException>(() => library.Create("Easy", values));
        }

        [Fact]
        public void StoreRefusesBadLibrariesKeepsAGoodBackupAndLeavesDamagedFilesAlone()
        {
            string path = Path.Combine(_game, "profiles.json");
            var library = new RuneProfileLibrary();
            library.Create("Hard", new[] { Value("a", "1") });
            RuneProfileStore.Save(path, library);
            library.Create("Easy", new[] { Value("a", "2") });
            // The second save moves the earlier file aside, so the .bak holds the one-profile
            // library.
            RuneProfileStore.Save(path, library);
            Assert.Single(RuneProfileStore.Load(path + ".bak", out _).Profiles);

            // Each library is refused on save: an unknown schema, an ActiveId matching no profile,
            // a profile whose Id is hard, and a recovery with key a twice. twins adds two names
            // that differ only in case.
            var bad = new[]
            {
                new RuneProfileLibrary { Schema = 2 },
                new RuneProfileLibrary { ActiveId = Guid.NewGuid().ToString("N") },
                new RuneProfileLibrary { Profiles = { new RuneProfile { Id = "hard", Name = "Hard", Values = { Value("a", "1") } } } },
                new RuneProfileLibrary { Recovery = new RuneProfileRecovery { Values = { Value("a", "1"), Value("a", "2") } } },
            };
            RuneProfileLibrary twins = RuneProfileStore.Clone(library);
            twins.Profiles[1].Name = "HARD";
            foreach (var each in bad.Append(twins)) Assert.Throws<InvalidDataException>(() => RuneProfileStore.Save(path, each));
            // Refused saves leave the file as it was, still holding two profiles and loading with
            // no warning.
            Assert.Equal(2, RuneProfileStore.Load(path, out string warning).Profiles.Count);
            Assert.Null(warning);

            File.WriteAllText(path, "{ damaged");
            // A main file that cannot be parsed falls back to the backup and says so through the
            // warning.
            Assert.Single(RuneProfileStore.Load(path, out warning).Profiles);
            Assert.Equal("Recovered profiles from backup.", warning);
            File.WriteAllText(path + ".bak", "[]");
            // With the backup also unreadable (a JSON array), Load returns null and a warning
            // instead of throwing.
            Assert.Null(RuneProfileStore.Load(path, out warning));
            Assert.StartsWith("Could not read profiles", warning);
            // A file that does not exist loads as an empty library.
            Assert.Empty(RuneProfileStore.Load(Path.Combine(_game, "none.json"), out warning).Profiles);
        }
    }
}
