/*
 * Keeps named snapshots of the other plug-ins' config values and applies them through one binding
 * per setting. BindProfiles builds the bindings when the window opens, and any change in a watched
 * config file marks the plan stale. RefreshProfiles then replans lazily, so the header's dirty dot
 * and the manager's change list are recomputed only after a change. Switching or restoring records
 * a recovery snapshot, writes the planned values, clears undo and saves the library to a JSON file
 * in the config folder. The menu, the manager and the name form stack as panels with the form on
 * top, and the topmost panel takes presses and Esc.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using BepInEx;
using BepInEx.Configuration;
using ConfigurationManager.Utilities;
using RuneConfig;
using RuneConfig.Presentation;
using UnityEngine;

namespace ConfigurationManager
{
    /// <summary>Profiles: snapshots of the other mods' settings, switched from the header's menu and kept in the manager.</summary>
    public partial class ConfigurationManager
    {
        /// <summary>
        /// Which name form is open, None meaning closed; Rename and Duplicate read the profile in
        /// _profileSelected.
        /// </summary>
        private enum ProfileForm { None, Create, Rename, Duplicate }

        /// <summary>
        /// Row heights of the menu list, the manager list and the change list; each sets both the
        /// scroll extent and the row placement.
        /// </summary>
        private const float ProfileMenuRow = 44f, ProfileListRow = 64f, ProfileChangeRow = 96f;
        /// <summary>
        /// Indexed by the RuneProfileOutcome value in OutcomeText, so both arrays must follow the
        /// enum's order with one entry per member, in the same order in both languages.
        /// </summary>
        private static readonly string[] OutcomeEn = { "Will change", "Unchanged", "Read-only", "Missing", "Invalid", "Conflict", "Applied", "Adjusted", "Failed" };
        private static readonly string[] OutcomeRu = { "Изменится", "Без изменений", "Только чтение", "Нет в игре", "Неверное значение", "Конфликт", "Применено", "Скорректировано", "Ошибка" };
        /// <summary>One binding per config setting of the other plug-ins, by the value's Identity.</summary>
        private readonly Dictionary<string, RuneProfileBinding> _profileBindings = new Dictionary<string, RuneProfileBinding>();
        /// <summary>
        /// Config files that already have the SettingChanged handler; the set keeps repeated
        /// BindProfiles calls from attaching it twice.
        /// </summary>
        private readonly HashSet<ConfigFile> _watchedConfigs = new HashSet<ConfigFile>();
        private RuneProfileLibrary _profiles;
        private List<RuneProfileStep> _profilePlan = new List<RuneProfileStep>();
        private ProfileForm _profileForm;
        /// <summary>
        /// _profilesStale starts true so the first RefreshProfiles plans; _profilesDamaged, once
        /// set, blocks every save for the session.
        /// </summary>
        private bool _profilesDamaged, _profilesStale = true, _profileDirty, _profileMenuOpen, _profileManagerOpen;
        /// <summary>
        /// _profileDeleteArmed holds the id awaiting a second Delete click; _profileNameError is
        /// the translated reason a name was refused.
        /// </summary>
        private string _profileSelected, _profileDeleteArmed, _profileName = "", _profileNameError;
        private float _profileMenuScroll, _profileListScroll, _profileChangeScroll;

        private string ProfilesPath => Path.Combine(Paths.ConfigPath, GUID + ".profiles.json");
        private bool ProfilePanelOpen => _profileMenuOpen || _profileManagerOpen || _profileForm != ProfileForm.None;

        /// <summary>A damaged file is kept as it is: the library starts empty and is never saved over it.</summary>
        private void LoadProfiles()
        {
            // Load returns null for a damaged file; any warning is shown whether or not the load
            // succeeded.
            _profiles = RuneProfileStore.Load(ProfilesPath, out string warning);
            _profilesDamaged = _profiles == null;
            // An empty library keeps the panels working, while _profilesDamaged keeps SaveProfiles
            // from writing over the file.
            if (_profilesDamaged) _profiles = new RuneProfileLibrary();
            if (warning != null) ShowStatus(warning);
        }

        private void SaveProfiles()
        {
            // Every save goes through here, so edits made to a damaged library live only in
            // memory.
            if (_profilesDamaged)
            {
                ShowStatus(RuneText("Файл профилей повреждён, изменения не сохраняются: ", "The profiles file is damaged; changes are not saved: ") + ProfilesPath);
                return;
            }
            // Only file-system and permission errors are turned into a status message; other
            // exceptions propagate.
            try { RuneProfileStore.Save(ProfilesPath, _profiles); }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            { ShowStatus(RuneText("Не удалось сохранить профили: ", "Could not save profiles: ") + ex.Message); }
        }

        /// <summary>Binds the config settings that CollectSettings found, this plug-in's own left out; their files' changes re-plan the dirty state.</summary>
        private void BindProfiles()
        {
            _profileBindings.Clear();
            // Skipping GUID keeps the manager's own window and language settings out of snapshots.
            foreach (ModEntry mod in _mods.Where(m => m.Guid != GUID))
                foreach (ConfigSettingEntry setting in mod.Settings.OfType<ConfigSettingEntry>())
                {
                    ConfigEntryBase entry = setting.Entry;
                    Type type = entry.SettingType;
                    // Reads and writes go through the entry's serialized text, so values of any
                    // type are stored and compared as strings. Normalize round-trips text through
                    // the setting's type, so two spellings of the same value compare equal.
                    // CanWrite reads ReadOnly on each call.
                    var binding = new RuneProfileBinding
                    {
                        Metadata = new RuneProfileValue { Guid = mod.Guid, Mod = mod.Title, Section = entry.Definition.Section, Key = entry.Definition.Key, Type = type.Name },
                        Read = entry.GetSerializedValue,
                        Normalize = text => TomlTypeConverter.ConvertToString(TomlTypeConverter.ConvertToValue(text, type), type),
                        Write = entry.SetSerializedValue,
                        CanWrite = () => setting.ReadOnly != true
                    };
                    // Keyed by Identity, so of two entries with the same identity the later one
                    // wins; the Clear above drops bindings of mods no longer collected.
                    _profileBindings[binding.Metadata.Identity()] = binding;
                    // The handler is never detached and survives rebinds; it only raises the stale
                    // flag, leaving the planning to the next draw.
                    if (_watchedConfigs.Add(entry.ConfigFile)) entry.ConfigFile.SettingChanged += (sender, args) => _profilesStale = true;
                }
            // Forces a replan against the new bindings even when no setting changed.
            _profilesStale = true;
        }

        /// <summary>Plans the active profile for the dirty dot and the manager's selected one, only after a change.</summary>
        private void RefreshProfiles()
        {
            // Called on every header draw; this check limits the two Plan calls to frames after a
            // change.
            if (!_profilesStale) return;
            _profilesStale = false;
            RuneProfile active = _profiles.Find(_profiles.ActiveId), selected = _profiles.Find(_profileSelected);
            // Dirty when the plan finds live values that differ from the active profile; with no
            // active profile the dot is off.
            _profileDirty = active != null && RuneProfileEngine.Dirty(RuneProfileEngine.Plan(active.Values, _profileBindings));
            // With nothing selected the plan is empty, so the manager lists no changes.
            _profilePlan = selected == null ? new List<RuneProfileStep>() : RuneProfileEngine.Plan(selected.Values, _profileBindings);
        }

        private List<RuneProfileValue> CaptureProfile() => RuneProfileEngine.Capture(_profileBindings.Values, out _);

        /// <summary>
        /// Outcome value 0 selects the first entry, "Will change" in English.
        /// </summary>
        private string OutcomeText(RuneProfileOutcome outcome) => (Russian ? OutcomeRu : OutcomeEn)[(int)outcome];

        /// <summary>Writes the profile's values, keeping the current ones and the active id for Restore.</summary>
        private void SwitchProfile(RuneProfile profile)
        {
            // Both the plan and the recovery capture read the settings as they stand before Apply
            // writes anything.
            List<RuneProfileStep> steps = RuneProfileEngine.Plan(profile.Values, _profileBindings);
            // Only one recovery is kept: each switch replaces the last, so Restore goes back one
            // switch only. The "o" format gives a round-trip UTC timestamp.
            _profiles.Recovery = new RuneProfileRecovery { PreviousActiveId = _profiles.ActiveId, CreatedUtc = DateTime.UtcNow.ToString("o"), Values = CaptureProfile() };
            RuneProfileEngine.Apply(steps);
            // ActiveId is set whatever the steps' outcomes were.
            _profiles.ActiveId = profile.Id;
            ProfileApplied(profile.Name, steps);
        }

        /// <summary>
        /// Relies on a recovery existing; the manager's Restore button is enabled only when
        /// Recovery is not null. The recovery is not cleared, so Restore can be pressed again.
        /// </summary>
        private void RestoreProfiles()
        {
            RuneProfileRecovery recovery = _profiles.Recovery;
            List<RuneProfileStep> steps = RuneProfileEngine.Plan(recovery.Values, _profileBindings);
            RuneProfileEngine.Apply(steps);
            _profiles.ActiveId = recovery.PreviousActiveId;
            ProfileApplied(RuneText("До последнего переключения", "Before last switch"), steps);
        }

        /// <summary>Undo cannot reach back over written values; the status counts the outcomes.</summary>
        private void ProfileApplied(string name, List<RuneProfileStep> steps)
        {
            _history.Clear();
            _profilesStale = true;
            // Groups are ordered by enum value, so three steps of outcome 0 and one of outcome 3
            // in profile "Work" give "Work: Will change 3 · Missing 1".
            _status = name + ": " + string.Join(" · ", steps.GroupBy(s => s.Outcome).OrderBy(g => g.Key).Select(g => OutcomeText(g.Key) + " " + g.Count()).ToArray());
            SaveProfiles();
        }

        private void DrawProfileHeader()
        {
            // Replans first, so the dirty dot matches the current settings.
            RefreshProfiles();
            RuneProfilePaint.Header(_canvas, _profiles.Find(_profiles.ActiveId)?.Name, _profileDirty, Russian);
            if (_canvas.Button(RuneGeometry.Profiles, "rune-profiles", RuneText("Профили конфигов", "Config profiles"))) _profileMenuOpen = true;
        }

        /// <summary>Esc's step for the profile panels, the name form first.</summary>
        private bool CloseProfilePanel()
        {
            if (_profileForm != ProfileForm.None)
            {
                _profileForm = ProfileForm.None;
                // Takes keyboard focus off the name field so its text stops taking keys.
                GUI.FocusControl(null);
            }
            else if (_profileManagerOpen) _profileManagerOpen = false;
            else if (_profileMenuOpen) _profileMenuOpen = false;
            else return false;
            return true;
        }

        /// <summary>The open profile panels over the window; a press outside the top one closes it.</summary>
        private void DrawProfilePanels()
        {
            if (!ProfilePanelOpen) return;
            GUITooltips.Clear();
            Event e = Event.current;
            // The layout is built from the profile count, so the menu's height follows the list.
            var menu = new RuneProfileMenuLayout(_profiles.Profiles.Count);
            // Only the topmost panel's box counts for the outside test: the form, else the
            // manager, else the menu.
            Box top = _profileForm != ProfileForm.None ? RuneProfilePaint.NameWindow : _profileManagerOpen ? RuneProfilePaint.Window : menu.Menu;
            if (e.type == EventType.MouseDown && !top.Contains(e.mousePosition.x, e.mousePosition.y))
            {
                // An outside press closes one layer and is consumed, so any layer beneath stays
                // open and nothing behind it gets the press.
                CloseProfilePanel();
                e.Use();
                return;
            }
            if (_profileMenuOpen) DrawProfileMenu(menu);
            // The manager is drawn disabled while the name form covers it, so its buttons take no
            // clicks.
            GUI.enabled = _profileForm == ProfileForm.None;
            if (_profileManagerOpen) DrawProfileManager();
            GUI.enabled = true;
            if (_profileForm != ProfileForm.None) DrawProfileNameForm();
        }

        private void DrawProfileMenu(RuneProfileMenuLayout layout)
        {
            _canvas.BlockWindowDrag(layout.Menu);
            List<RuneProfile> profiles = _profiles.Profiles;
            RuneProfilePaint.MenuFrame(_canvas, Russian, profiles.Count);
            Box list = layout.List;
            if (profiles.Count == 0) _canvas.Text(RuneText("Профилей пока нет.", "No profiles yet."), new Box(list.X + 12f, list.Y + 12f, list.W - 24f, 26f), 15, RunePaint.Description);
            _profileMenuScroll = _canvas.Scroll(list, _profileMenuScroll, profiles.Count * ProfileMenuRow, "profile-menu-list");
            _canvas.PushClip(list);
            for (int i = 0; i < profiles.Count; i++)
            {
                RuneProfile profile = profiles[i];
                // Rows are offset by the scroll value and clipped to the list box between PushClip
                // and PopClip.
                var row = new Box(list.X, list.Y + i * ProfileMenuRow - _profileMenuScroll, list.W, ProfileMenuRow);
                bool active = profile.Id == _profiles.ActiveId;
                RuneProfilePaint.Item(_canvas, row, profile.Name, null, active, _canvas.Hover(row), active && _profileDirty);
                if (_canvas.Button(row, "profile-menu-" + profile.Id))
                {
                    // The menu is closed before the switch, so it is gone on the next frame.
                    _profileMenuOpen = false;
                    SwitchProfile(profile);
                }
            }
            _canvas.PopClip();
            if (_canvas.Button(layout.Create, "profile-menu-create")) OpenProfileForm(ProfileForm.Create);
            if (_canvas.Button(layout.Manage, "profile-menu-manage"))
            {
                _profileMenuOpen = false;
                _profileManagerOpen = true;
                _profileDeleteArmed = null;
                // Selects the active profile, else the first, else none; the stale flag makes the
                // change list plan for it.
                _profileSelected = _profiles.ActiveId ?? _profiles.Profiles.FirstOrDefault()?.Id;
                _profilesStale = true;
            }
        }

        /// <summary>
        /// Rename and Duplicate need a selected profile; their buttons are drawn only after the
        /// manager's check that one exists.
        /// </summary>
        private void OpenProfileForm(ProfileForm form)
        {
            RuneProfile selected = _profiles.Find(_profileSelected);
            _profileMenuOpen = false;
            _profileForm = form;
            // Duplicating "Work" starts the field at "Work (copy)" in English; Create starts
            // empty.
            _profileName = form == ProfileForm.Rename ? selected.Name : form == ProfileForm.Duplicate ? selected.Name + RuneText(" (копия)", " (copy)") : "";
            _profileNameError = null;
            // Focuses the field by its control name, so the form opens ready for typing.
            GUI.FocusControl("profile-name");
        }

        /// <summary>A button painted as the manager's; true on a click while enabled.</summary>
        private bool ProfileButton(Box box, string name, string title, bool enabled = true)
        {
            RuneProfilePaint.Button(_canvas, box, title, enabled);
            // _canvas.Button is still called when disabled, and its click is then ignored.
            return _canvas.Button(box, name) && enabled;
        }

        private void DrawProfileManager()
        {
            _canvas.BlockWindowDrag(RuneProfilePaint.Window);
            RuneProfilePaint.Frame(_canvas, Russian);
            if (_canvas.Button(RuneProfilePaint.Close, "profile-close", RuneText("Закрыть · Esc", "Close · Esc"))) _profileManagerOpen = false;
            if (_canvas.Button(RuneProfilePaint.Create, "profile-create")) OpenProfileForm(ProfileForm.Create);
            List<RuneProfile> profiles = _profiles.Profiles;
            Box list = RuneProfilePaint.List;
            _profileListScroll = _canvas.Scroll(list, _profileListScroll, profiles.Count * ProfileListRow, "profile-list");
            _canvas.PushClip(list);
            for (int i = 0; i < profiles.Count; i++)
            {
                RuneProfile profile = profiles[i];
                var row = new Box(list.X, list.Y + i * ProfileListRow - _profileListScroll, list.W, ProfileListRow);
                bool active = profile.Id == _profiles.ActiveId;
                RuneProfilePaint.Item(_canvas, row, profile.Name, RuneText("Настроек: " + profile.Values.Count, profile.Values.Count + " settings"), active, profile.Id == _profileSelected, active && _profileDirty);
                if (_canvas.Button(row, "profile-item-" + profile.Id))
                {
                    _profileSelected = profile.Id;
                    _profileChangeScroll = 0f;
                    _profilesStale = true;
                }
            }
            _canvas.PopClip();
            // Enabled only after a switch has stored a recovery.
            if (ProfileButton(RuneProfilePaint.Restore, "profile-restore", RuneText("До последнего переключения", "Before last switch"), _profiles.Recovery != null)) RestoreProfiles();
            RuneProfile selected = _profiles.Find(_profileSelected);
            // Everything below works on the selected profile.
            if (selected == null) return;

            // Replans in case this frame's selection click marked the plan stale.
            RefreshProfiles();
            DateTime updated;
            // UpdatedUtc is parsed as a round-trip timestamp and shown in local time; text that
            // does not parse is shown as it is.
            RuneProfilePaint.Heading(_canvas, selected.Name, RuneText("Обновлён ", "Updated ") + (DateTime.TryParse(selected.UpdatedUtc, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out updated)
                ? updated.ToLocalTime().ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture) : selected.UpdatedUtc));
            // Counts steps that will change, steps already equal, and steps that cannot be applied
            // (missing, locked or invalid).
            RuneProfilePaint.Stats(_canvas, Russian, _profilePlan.Count(s => s.Outcome == RuneProfileOutcome.Ready), _profilePlan.Count(s => s.Outcome == RuneProfileOutcome.Unchanged),
                _profilePlan.Count(s => s.Outcome == RuneProfileOutcome.Missing || s.Outcome == RuneProfileOutcome.Locked || s.Outcome == RuneProfileOutcome.Invalid));
            // Unchanged steps are counted above but left out of the list.
            List<RuneProfileStep> changes = _profilePlan.Where(s => s.Outcome != RuneProfileOutcome.Unchanged).ToList();
            Box box = RuneProfilePaint.Changes;
            _profileChangeScroll = _canvas.Scroll(box, _profileChangeScroll, changes.Count * ProfileChangeRow, "profile-changes");
            _canvas.PushClip(box);
            for (int i = 0; i < changes.Count; i++)
            {
                RuneProfileStep step = changes[i];
                var row = new Box(box.X, box.Y + i * ProfileChangeRow - _profileChangeScroll, box.W, ProfileChangeRow - 8f);
                // Shows the planned target, falling back to the stored value when the plan gives
                // none; the last argument is true for every outcome but Ready.
                RuneProfilePaint.Change(_canvas, row, step.Value.Key, step.Value.Mod + " · " + step.Value.Section, step.Before, step.Target ?? step.Value.Value,
                    OutcomeText(step.Outcome), step.Outcome != RuneProfileOutcome.Ready);
            }
            _canvas.PopClip();

            // Edit applies the profile the same way and also closes the manager, so the window's
            // pages then show the newly active values.
            if (ProfileButton(RuneProfilePaint.Apply, "profile-apply", RuneText("Применить", "Apply"))) SwitchProfile(selected);
            if (ProfileButton(RuneProfilePaint.Edit, "profile-edit", RuneText("Изменить", "Edit")))
            {
                SwitchProfile(selected);
                _profileManagerOpen = false;
            }
            if (ProfileButton(RuneProfilePaint.Save, "profile-save", RuneText("Сохранить текущие настройки", "Save current settings")))
            {
                // Overwrites the selected profile's values with a fresh capture; the active
                // profile does not change.
                _profiles.Update(selected.Id, CaptureProfile());
                _profilesStale = true;
                _status = RuneText("Сохранено в профиль: ", "Saved to profile: ") + selected.Name;
                SaveProfiles();
            }
            if (ProfileButton(RuneProfilePaint.Rename, "profile-rename", RuneText("Переименовать", "Rename"))) OpenProfileForm(ProfileForm.Rename);
            if (ProfileButton(RuneProfilePaint.Duplicate, "profile-duplicate", RuneText("Дублировать", "Duplicate"))) OpenProfileForm(ProfileForm.Duplicate);
            // The first click asks once more through the button's title; the second removes the snapshot.
            bool armed = _profileDeleteArmed == selected.Id;
            if (ProfileButton(RuneProfilePaint.Delete, "profile-delete", armed ? RuneText("Точно удалить?", "Really delete?") : RuneText("Удалить", "Delete")))
            {
                // Each click toggles the armed state: the first arms this id, the second clears it
                // and deletes the profile.
                _profileDeleteArmed = armed ? null : selected.Id;
                if (armed)
                {
                    _profiles.Remove(selected.Id);
                    // The selection falls back to the active profile, else the first, else none.
                    _profileSelected = _profiles.ActiveId ?? _profiles.Profiles.FirstOrDefault()?.Id;
                    _profilesStale = true;
                    SaveProfiles();
                }
            }
        }

        private void DrawProfileNameForm()
        {
            _canvas.BlockWindowDrag(RuneProfilePaint.NameWindow);
            Event e = Event.current;
            // Enter is consumed here so the text field does not take it, and then it counts as
            // Save below.
            bool enter = e.type == EventType.KeyDown && (e.keyCode == KeyCode.Return || e.keyCode == KeyCode.KeypadEnter);
            if (enter) e.Use();
            // name is null for Create, where no profile is selected.
            string title, description, name = _profiles.Find(_profileSelected)?.Name;
            switch (_profileForm)
            {
                case ProfileForm.Rename:
                    title = RuneText("Переименовать профиль", "Rename profile");
                    description = RuneText("Новое название для «" + name + "».", "A new name for \"" + name + "\".");
                    break;
                case ProfileForm.Duplicate:
                    title = RuneText("Дублировать профиль", "Duplicate profile");
                    description = RuneText("Копия «" + name + "» с её значениями.", "A copy of \"" + name + "\" with its values.");
                    break;
                default:
                    title = RuneText("Новый профиль", "New profile");
                    description = RuneText("Сохраняет текущие настройки модов.", "Saves the mods' current settings.");
                    break;
            }
            RuneProfilePaint.NameForm(_canvas, Russian, title, description, _profileNameError);
            _profileName = _canvas.Field(RuneProfilePaint.NameField.Inset(8f), "profile-name", _profileName);
            // Cancel takes priority over Enter in the same event; otherwise Save or Enter submits.
            if (_canvas.Button(RuneProfilePaint.NameCancel, "profile-name-cancel")) CloseProfilePanel();
            else if (_canvas.Button(RuneProfilePaint.NameSave, "profile-name-save") || enter) SaveProfileName();
        }

        /// <summary>Creates, renames or duplicates; a refused name keeps the form open with the reason.</summary>
        private void SaveProfileName()
        {
            try
            {
                // Duplicate copies the selected profile's stored values and passes false as
                // Create's third argument, while a new profile captures the live settings with the
                // default.
                if (_profileForm == ProfileForm.Rename) _profiles.Rename(_profileSelected, _profileName);
                else if (_profileForm == ProfileForm.Duplicate) _profileSelected = _profiles.Create(_profileName, _profiles.Find(_profileSelected).Values, false).Id;
                else _profileSelected = _profiles.Create(_profileName, CaptureProfile()).Id;
            }
            catch (Exception ex) when (ex is ArgumentException || ex is InvalidOperationException)
            {
                _profileNameError = ProfileError(ex.Message);
                GUI.FocusControl("profile-name");
                return;
            }
            // Closes only the form; the menu was already closed when it opened, and the manager
            // stays as it was.
            CloseProfilePanel();
            _profilesStale = true;
            SaveProfiles();
        }

        /// <summary>The library's messages in the chosen language.</summary>
        private static string ProfileError(string message)
        {
            // Matches the library's English messages exactly; any other message is shown as it is
            // in both languages.
            switch (message)
            {
                case "Use 1–48 characters without line breaks.": return RuneText("Используйте от 1 до 48 символов без переносов строк.", message);
                case "A profile with this name already exists.": return RuneText("Профиль с таким названием уже есть.", message);
                case "The limit is 64 profiles.": return RuneText("Можно хранить не больше 64 профилей.", message);
                case "There are no supported settings to save.": return RuneText("Нет настроек, которые можно сохранить.", message);
                case "Profile not found.": return RuneText("Профиль не найден.", message);
                default: return message;
            }
        }
    }
}
