/*
 * Builds a searchable catalog of the game's console commands, each setting of the listed mods and
 * the stat groups of one affix command, then draws either a search box with up to eight hits or an
 * editor for a single setting. Opening fills the catalog and an identity-to-setting map and resets
 * the state. Each GUI event then goes through DrawSpotlight, which scales the frame and sends it
 * to the search or the editor depending on whether _spotSetting is set. Choosing a setting hit
 * opens the editor on a snapshot of its value, while choosing a command runs it through the game
 * console. SpotlightCloses has to see events before the window so that Esc and outside presses
 * close the spotlight, and saving only writes if the setting still shows the text the editor
 * captured.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using BepInEx.Configuration;
using ConfigurationManager.Utilities;
using RuneConfig;
using RuneConfig.Presentation;
using UnityEngine;

namespace ConfigurationManager
{
    /// <summary>The spotlight: one search over the game's commands, every setting and the stat modifiers, and a setting editor.</summary>
    public partial class ConfigurationManager
    {
        /// <summary>
        /// One name is used both to draw the search field and to give it focus again, so the two
        /// must stay the same.
        /// </summary>
        private const string SpotField = "spot-search";
        private readonly List<RuneSpotEntry> _spotCatalog = new List<RuneSpotEntry>();
        /// <summary>
        /// Rebuilt on every open so that a setting hit's Id resolves to the setting it was built
        /// from.
        /// </summary>
        private readonly Dictionary<string, SettingEntryBase> _spotSettings = new Dictionary<string, SettingEntryBase>();
        private readonly RuneSpotNavigation _spotWalk = new RuneSpotNavigation();
        private List<RuneSpotHit> _spotHits = new List<RuneSpotHit>();
        private ConfigEntry<KeyboardShortcut> _spotKey;
        private bool _spotOpen;
        /// <summary>
        /// _editorShown is the setting's text at the moment the editor opened, and SaveSpotEditor
        /// compares the live text against it.
        /// </summary>
        private string _spotInput = "", _spotStatus = "", _editorShown;
        // The editor's setting (null while searching) and the value it shows until saved.
        private SettingEntryBase _spotSetting;
        private object _editorValue;

        /// <summary>
        /// The close loop uses non-short-circuit | so that every panel is asked to close on each
        /// pass, and it repeats until none of them reports closing anything.
        /// </summary>
        private void OpenSpotlight(SettingEntryBase setting = null)
        {
            // The window's panels would take input under the spotlight.
            while (CloseHelp() | ClosePopup() | CloseSourceMenu() | CloseProfilePanel()) { }
            _modPickerOpen = false;
            CollectSettings();
            // The catalog starts empty on each open, so commands and settings that appeared since
            // the last open are picked up.
            _spotCatalog.Clear();
            _spotSettings.Clear();
            foreach (Terminal.ConsoleCommand command in Terminal.commands.Values)
                _spotCatalog.Add(new RuneSpotEntry { Kind = RuneSpotKind.Command, Name = command.Command, Description = command.Description, Owner = "Valheim" });
            foreach (ModEntry mod in _mods)
                foreach (SettingEntryBase s in mod.Settings)
                {
                    string id = Identity(s);
                    _spotSettings[id] = s;
                    _spotCatalog.Add(new RuneSpotEntry { Kind = RuneSpotKind.Setting, Id = id, Name = s.DispName, Description = s.Description, Owner = mod.Title, OwnerGuid = mod.Guid, Section = Section(s) });
                }
            // One entry a stat of hd_pov_affix's keys; the key's More_ or Inc_ prefix gives its form, else it is flat.
            Terminal.commands.TryGetValue("hd_pov_affix", out Terminal.ConsoleCommand affix);
            // Keys collapse to one stat: "Inc_ArmorFlat" and "More_ArmorPct" both strip to
            // "Armor", which gives one entry with the forms Inc and More. Without the command the
            // list is empty and no stat entries are added.
            foreach (var stat in (affix?.GetTabOptions() ?? new List<string>()).GroupBy(key => Regex.Replace(key, @"^(More_|Inc_)|(Flat|Pct)$", "")))
                _spotCatalog.Add(new RuneSpotEntry { Kind = RuneSpotKind.Command, Name = RuneSpotAffix.EnglishName(stat.Key), Owner = "Valheim", AffixStat = stat.Key,
                    AffixForms = stat.Select(key => key.StartsWith("More_") ? "More" : key.StartsWith("Inc_") ? "Inc" : "Flat").Distinct().ToArray() });
            _spotOpen = true;
            _spotInput = "";
            _spotWalk.Reset();
            // A null setting opens the search, and a setting passed from a right click opens the
            // editor directly.
            EditInSpotlight(setting);
        }

        private void CloseSpotlight()
        {
            ClosePopup();
            _canvas.ReleaseInput();
            // Its fields are gone, so none of them keeps the keys: the console under it takes them again.
            GUI.FocusControl(null);
            // A key capture that is still waiting would otherwise outlive the spotlight.
            EndCapture();
            _spotOpen = false;
        }

        /// <summary>Opens the editor on the setting as it is now; null goes back to the search. A key capture still waiting ends.</summary>
        private void EditInSpotlight(SettingEntryBase setting)
        {
            EndCapture();
            _spotSetting = setting;
            // Edits change only _editorValue until Save, so the live setting is untouched while
            // editing.
            _editorValue = setting?.Get();
            _editorShown = setting == null ? null : ValueText(setting);
            _spotStatus = "";
        }

        /// <summary>The spotlight on screen, centred and scaled like the window; the search keeps its top as its rows come and go.</summary>
        private Box SpotBox(out float scale)
        {
            scale = RuneGeometry.Fit(Screen.width, Screen.height, _scale.Value);
            bool editor = _spotSetting != null;
            float w = (editor ? RuneSpotEditorPaint.Window.W : RuneSpotPaint.TotalWidth) * scale, h = (editor ? RuneSpotEditorPaint.Window.H : RuneSpotPaint.Height) * scale;
            // The y position always uses the full search height, so the top edge stays in place
            // while the height shrinks with the hit count.
            return new Box((Screen.width - w) / 2f, (Screen.height - h) / 2f, w, editor ? h : RuneSpotPaint.HeightFor(_spotHits.Count) * scale);
        }

        /// <summary>Esc (after a dropdown or a key capture) and a press outside close the spotlight, before the window sees them.</summary>
        private bool SpotlightCloses(Event e)
        {
            if (!_spotOpen) return false;
            Vector2 p = e.mousePosition;
            if (e.type == EventType.KeyDown && e.keyCode == KeyCode.Escape)
            {
                // Esc first closes an open dropdown. With a key capture running, it only ends the
                // capture, and only a bare Esc closes the spotlight.
                if (!ClosePopup() && _capture == null) CloseSpotlight();
                EndCapture();
            }
            else if (e.type == EventType.MouseDown && RuneOutsideClick.ShouldClose(p.x, p.y, e.button, GUIUtility.hotControl != 0, SpotBox(out _), null, null))
            {
                // The game must not see this button until it is released.
                _guard.Begin(e.button, Time.frameCount);
                CloseSpotlight();
            }
            else return false;
            // Consumed here so the window under the spotlight never acts on the same Esc or press.
            e.Use();
            return true;
        }

        private void DrawSpotlight()
        {
            Event e = Event.current;
            Matrix4x4 matrix = GUI.matrix;
            Box box = SpotBox(out float scale);
            // Painting uses unscaled spotlight coordinates from the box's corner, and the matrix
            // is restored at the end so the rest of the GUI is unaffected.
            GUI.matrix = Matrix4x4.TRS(new Vector3(box.X, box.Y, 0f), Quaternion.identity, new Vector3(scale, scale, 1f));
            GUITooltips.Clear();
            _canvas.BeginFrame();
            // A text draft whose field lost focus is committed before this frame draws.
            if (_draftName != null && GUI.GetNameOfFocusedControl() != _draftName) CommitDraft();
            // The spotlight's own key types nothing.
            if (e.type == EventType.KeyDown && (e.keyCode != KeyCode.None && e.keyCode == _spotKey.Value.MainKey || e.character == '`') || CaptureKey(e)) e.Use();
            if (_spotSetting != null) DrawSpotEditor(e);
            else DrawSpotSearch(e);
            // Nothing under the spotlight takes a press or a key.
            if (e.type == EventType.MouseDown || e.type == EventType.KeyDown) e.Use();
            GUI.matrix = matrix;
        }

        /// <summary>The first eight hits: a command's argument options after its name and a space, else the search.</summary>
        private List<RuneSpotHit> SpotHits()
        {
            int space = _spotInput.IndexOf(' ');
            Terminal.ConsoleCommand command = null;
            // The command name must come before a space that is not the first character, and it is
            // lowercased for the lookup. For example "cmd ab" looks up "cmd".
            if (space > 0) Terminal.commands.TryGetValue(_spotInput.Substring(0, space).ToLower(), out command);
            RuneSpotEntry entry = command == null ? null : _spotCatalog.FirstOrDefault(c => c.AffixStat == null && c.Name == command.Command);
            List<RuneSpotHit> hits = entry == null || command.GetTabOptions() == null ? null : RuneSpotSearch.CompleteArguments(entry, command.GetTabOptions(), _spotInput);
            // When argument completion gives nothing, the whole line is searched as text instead.
            return (hits != null && hits.Count > 0 ? hits : RuneSpotSearch.Find(_spotCatalog, _spotInput)).Take(8).ToList();
        }

        private void DrawSpotSearch(Event e)
        {
            _spotHits = SpotHits();
            // Selected can point past the end after the list shrinks, so it is clamped to the last
            // hit.
            RuneSpotHit selected = _spotHits.Count == 0 ? null : _spotHits[Math.Min(_spotWalk.Selected, _spotHits.Count - 1)];
            if (e.type == EventType.KeyDown)
                switch (e.keyCode)
                {
                    case KeyCode.UpArrow:
                    case KeyCode.DownArrow:
                        _spotInput = _spotWalk.Move(e.keyCode == KeyCode.UpArrow ? -1 : 1, _spotHits.Count, _workspace.ConsoleHistory, _spotInput);
                        break;
                    case KeyCode.Tab:
                        // Tab fills in only command hits, and a setting hit leaves the input as it
                        // is.
                        if (selected?.Entry.Kind != RuneSpotKind.Command) break;
                        _spotInput = selected.Text;
                        _spotWalk.Reset();
                        break;
                    case KeyCode.Return:
                    case KeyCode.KeypadEnter:
                        // A line recalled from the history runs as it is.
                        if (_spotWalk.HistoryIndex >= 0) RunSpotCommand(_spotInput);
                        else if (selected != null) SpotRun(selected);
                        break;
                }
            // A Return that opened the editor stops the search from drawing for this event.
            if (_spotSetting != null) return;
            // Keys handled above may have changed the input, so the hits are found again.
            _spotHits = SpotHits();
            RuneSpotPaint.Shell(_canvas, _spotHits.Count, _spotStatus);
            Box search = RuneSpotPaint.Search;
            string input = _canvas.Field(new Box(search.X + 46f, search.Y + 13f, search.W - 58f, 26f), SpotField, _spotInput);
            // Typing clears the last status and resets the selection and history walk.
            if (input != _spotInput)
            {
                _spotInput = input;
                _spotStatus = "";
                _spotWalk.Reset();
                _spotHits = SpotHits();
            }
            for (int i = 0; i < _spotHits.Count; i++)
            {
                RuneSpotHit hit = _spotHits[i];
                // Setting rows show the setting's current value, looked up through the identity
                // map.
                RuneSpotPaint.Result(_canvas, hit, RuneSpotPaint.Row(i), i == _spotWalk.Selected, hit.Entry.Kind == RuneSpotKind.Setting ? ValueText(_spotSettings[hit.Entry.Id]) : null);
                if (!_canvas.Button(RuneSpotPaint.Row(i), "spot-row-" + i)) continue;
                _spotWalk.Selected = i;
                SpotRun(hit);
                // The loop stops after a click because running a hit can clear the input or open
                // the editor.
                break;
            }
            // Focus goes back to the search field while searching so that typing always lands
            // there.
            if (_spotSetting == null && GUI.GetNameOfFocusedControl() != SpotField) GUI.FocusControl(SpotField);
        }

        private void SpotRun(RuneSpotHit hit)
        {
            if (hit.Entry.Kind == RuneSpotKind.Setting) EditInSpotlight(_spotSettings[hit.Entry.Id]);
            else RunSpotCommand(hit.Text);
        }

        /// <summary>Runs the line in the game's console as the console does; its first output line is the status.</summary>
        private void RunSpotCommand(string line)
        {
            _consoleOutput.Add("> " + line);
            // first is the index of the first line the command adds after the echoed prompt.
            int first = _consoleOutput.Count;
            // The scope marks the current thread as running a spotlight command for the whole
            // call.
            if (Console.instance != null) RuneConsoleCommandScope.Run(() => Console.instance.TryRunCommand(line));
            else _consoleOutput.Add(RuneText("Консоль игры ещё не создана.", "The game's console is not ready yet."));
            RuneConsoleLogic.AddHistory(_workspace.ConsoleHistory, line);
            // The history changed, so the workspace is marked for saving.
            _workspaceDirty = true;
            // If the command printed nothing, the status falls back to "Done:" followed by the
            // line.
            _spotStatus = _consoleOutput.Count > first ? RuneConsoleLogic.Plain(_consoleOutput[first]) : RuneText("Выполнено: ", "Done: ") + line;
            _spotInput = "";
            _spotWalk.Reset();
        }

        private void DrawSpotEditor(Event e)
        {
            SettingEntryBase setting = _spotSetting;
            Vector2 pointer = e.mousePosition;
            // A press outside an open dropdown closes it and is consumed, so it does not also hit
            // the controls under it.
            if (_popup.HasValue && e.type == EventType.MouseDown && !_popup.Value.Contains(pointer.x, pointer.y) && ClosePopup()) e.Use();
            RuneSpotEditorPaint.Shell(_canvas, setting.DispName, setting.PluginInfo?.Name, Section(setting), _spotStatus);
            Box value = RuneSpotEditorPaint.Value;
            // The value control is disabled under a dropdown or for a locked setting, while the
            // buttons below stay usable unless a dropdown is open.
            GUI.enabled = !_popup.HasValue && !Locked(setting);
            DrawValue(setting, _editorValue, new Box(value.X + 16f, value.Y + 22f, value.W - 32f, 38f), new Box(value.X + 16f, value.Y + 29f, 520f, 24f),
                "spot:" + Identity(setting), v => _editorValue = v);
            GUI.enabled = !_popup.HasValue;
            if (_canvas.Button(RuneSpotEditorPaint.Back, "spot-back")) EditInSpotlight(null);
            if (_canvas.Button(RuneSpotEditorPaint.Reload, "spot-reload"))
            {
                // Reload drops any pending text draft, then takes a fresh snapshot of the setting.
                _draftName = null;
                EditInSpotlight(setting);
            }
            if (_canvas.Button(RuneSpotEditorPaint.Save, "spot-save")) SaveSpotEditor(setting);
            GUI.enabled = true;
            if (_popup.HasValue) DrawPopup();
        }

        /// <summary>Writes the edited value only if the setting still holds what the editor showed.</summary>
        private void SaveSpotEditor(SettingEntryBase setting)
        {
            RuneSpotWriteResult result = RuneSpotWriteGuard.Apply(_editorShown, () => !Locked(setting), () => ValueText(setting), () =>
            {
                // A new gesture keeps this save from merging into an earlier undo entry.
                _history.BeginGesture();
                Write(setting, _editorValue);
            });
            // After a successful write the snapshot is refreshed, so the next save compares
            // against the new value.
            if (result == RuneSpotWriteResult.Applied) EditInSpotlight(setting);
            _spotStatus = result == RuneSpotWriteResult.Applied ? RuneText("Применено: ", "Applied: ") + setting.DispName + " = " + ValueText(setting)
                : result == RuneSpotWriteResult.Locked ? RuneText("Настройка только для чтения; ничего не записано.", "The setting is read-only; nothing was written.")
                : RuneText("Настройка изменилась, пока была открыта; ничего не записано. Обновите её.", "The setting changed meanwhile; nothing was written. Reload it.");
        }

        /// <summary>A right click on a row's title opens the setting in the spotlight's editor.</summary>
        private void EditOnRightClick(Box row, SettingEntryBase setting)
        {
            Event e = Event.current;
            // The title strip starts 32 units into the row and ends at x 958, and its vertical
            // offset depends on compact rows (13 or 9).
            var title = new Box(row.X + 32f, row.Y + (_compactRows.Value ? 13f : 9f), 958f - row.X - 32f, 27f);
            // Only a right button press over the title, while the GUI is enabled, opens the
            // editor.
            if (!GUI.enabled || e.type != EventType.MouseDown || e.button != 1 || !_canvas.Hover(title)) return;
            OpenSpotlight(setting);
            e.Use();
        }
    }
}
