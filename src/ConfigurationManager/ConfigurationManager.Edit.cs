/*
 * Draws and edits one setting per row and sends every change through Write, which refuses locked
 * settings and records the before and after values in _history. DrawControl lays out the row and
 * its actions, then calls DrawValue, which picks a control by the setting's type: toggle,
 * dropdown, slider with a text box, text fields for numbers, colours, vector axes and strings, or
 * a key-capture field. A text field keeps an uncommitted draft in shared fields, and CommitDraft
 * applies it on Enter or when another field takes focus. Dropdowns and the info view share one
 * popup state drawn by DrawPopup. Each user gesture calls _history.BeginGesture before its writes
 * so it undoes as one step, and UndoKeys replays the history under the same lock rule.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using BepInEx.Configuration;
using ConfigurationManager.Utilities;
using Newtonsoft.Json;
using RuneConfig.Presentation;
using UnityEngine;

namespace ConfigurationManager
{
    /// <summary>Editing: a control per row, locked settings, info, favourites, reset, and one undo history for every write.</summary>
    public partial class ConfigurationManager
    {
        /// <summary>
        /// Field names tried on a Unity vector type, in order; names the type lacks are skipped, so
        /// a Vector2 gets two boxes.
        /// </summary>
        private static readonly string[] Axes = { "x", "y", "z", "w" };
        /// <summary>
        /// Hidden config entry that stores the starred identities as a JSON string array, "[]" by
        /// default.
        /// </summary>
        private ConfigEntry<string> _favorites;
        /// <summary>
        /// The stars in memory; every toggle rewrites _favorites from this set.
        /// </summary>
        private HashSet<string> _favoriteIds;
        // The focused text field's uncommitted text, committed on Enter or when the field loses focus.
        private string _draftName, _draftText, _draftOriginal;
        /// <summary>
        /// Commit callback of the drafting field; it returns false when the text is refused.
        /// _draftOriginal holds the text shown when editing began, and a draft equal to it commits
        /// nothing.
        /// </summary>
        private Func<string, bool> _draftCommit;
        /// <summary>
        /// The setting the open popup belongs to; cleared together with the popup.
        /// </summary>
        private SettingEntryBase _popupSetting;
        // The dropdown's value and where its pick goes; the shortcut control that waits for a key.
        private object _popupValue;
        private Action<object> _popupWrite, _capture;
        /// <summary>
        /// Identity of the row waiting for a key, used only to show the prompt in that row.
        /// </summary>
        private string _captureId;
        /// <summary>
        /// True for the info view, false for a dropdown.
        /// </summary>
        private bool _popupInfo;
        /// <summary>
        /// Where the popup is drawn; null means no popup is open.
        /// </summary>
        private Box? _popup;
        private float _infoScroll;

        private void BindFavorites()
        {
            _favorites = Config.Bind("General", "Favourites", "[]", new ConfigDescription("Starred settings.", null, new System.ComponentModel.BrowsableAttribute(false)));
            // Text that fails to parse, or parses to null, gives an empty set instead of an error;
            // the stored text stays until the next toggle overwrites it.
            try { _favoriteIds = new HashSet<string>(JsonConvert.DeserializeObject<List<string>>(_favorites.Value) ?? new List<string>()); }
            catch (JsonException) { _favoriteIds = new HashSet<string>(); }
        }

        /// <summary>
        /// Key for favourites, control names and the waiting row: plugin GUID, section, and the
        /// config key, or the property name for property-backed settings.
        /// </summary>
        private static string Identity(SettingEntryBase setting) =>
            RuneIdentity.Create(setting.PluginInfo?.GUID, Section(setting), setting is ConfigSettingEntry config ? config.Entry.Definition.Key : ((PropertySettingEntry)setting).Property.Name);

        /// <summary>
        /// Only ReadOnly == true locks; null counts as editable.
        /// </summary>
        private static bool Locked(SettingEntryBase setting) => setting.ReadOnly == true;

        /// <summary>The one path of every write: locked settings take none, and each change is recorded for undo.</summary>
        private void Write(SettingEntryBase setting, object value)
        {
            // A locked setting returns before anything is read, so no history is recorded either.
            if (Locked(setting)) return;
            object before = setting.Get();
            setting.Set(value);
            // The value read back after Set is recorded rather than the requested one, so a value
            // the setting adjusts is stored as adjusted.
            _history.Record(setting, before, setting.Get());
        }

        /// <summary>
        /// Only config-backed settings have acceptable values; property-backed ones give null.
        /// </summary>
        private static AcceptableValueBase Acceptable(SettingEntryBase setting) => (setting as ConfigSettingEntry)?.Entry.Description.AcceptableValues;

        /// <summary>An AcceptableValueRange of any type; the other acceptable values are lists.</summary>
        private static bool IsRange(AcceptableValueBase acceptable) => acceptable != null && acceptable.GetType().Name.StartsWith("AcceptableValueRange");

        /// <summary>
        /// Reads a public property by name through reflection, so AcceptableValueRange&lt;T&gt; and
        /// the list types are read without knowing T.
        /// </summary>
        private static object Member(object owner, string name) => owner.GetType().GetProperty(name).GetValue(owner, null);

        /// <summary>The default, and the range or the accepted values, as the info popup shows them.</summary>
        private string Limits(SettingEntryBase setting)
        {
            // Invariant culture makes numbers read the same in either language, e.g. 0.5 rather
            // than 0,5.
            string text = RuneText("По умолчанию: ", "Default: ") + Convert.ToString(setting.DefaultValue, CultureInfo.InvariantCulture);
            AcceptableValueBase acceptable = Acceptable(setting);
            if (IsRange(acceptable))
                text += "\n" + RuneText("Диапазон: ", "Range: ") + Convert.ToString(Member(acceptable, "MinValue"), CultureInfo.InvariantCulture)
                    + " – " + Convert.ToString(Member(acceptable, "MaxValue"), CultureInfo.InvariantCulture);
            else if (acceptable != null)
                text += "\n" + RuneText("Допустимо: ", "Accepted: ") + string.Join(", ", ((Array)Member(acceptable, "AcceptableValues")).Cast<object>());
            return text;
        }

        /// <summary>The row's control, then its actions.</summary>
        private void DrawControl(Box row, SettingEntryBase setting)
        {
            float y = row.Y;
            string id = Identity(setting);
            bool locked = Locked(setting), compact = _compactRows.Value;
            // Compact rows sit 10 px higher, so every part of the row is placed at y − 10.
            Box control = RuneGeometry.Control(compact ? y - 10f : y);
            bool enabled = GUI.enabled;
            // A locked setting's control is drawn disabled; the earlier GUI.enabled is restored
            // afterwards, so a window that was already disabled stays that way.
            GUI.enabled = enabled && !locked;
            DrawValue(setting, setting.Get(), control, RuneGeometry.Range(compact ? y - 10f : y), id, value => Write(setting, value));
            GUI.enabled = enabled;

            bool favorite = _favoriteIds.Contains(id), hovered = _canvas.Hover(row);
            RunePaint.Actions(_canvas, compact ? y - 10f : y, favorite, locked, setting.DefaultValue != null, _language.Value, hovered);
            Box info = RuneLayout.Info(y, compact);
            // The info button is offered for locked settings too.
            if (_canvas.Button(info, "RuneInfo:" + id, RuneText("Описание", "About this setting"))) OpenPopup(setting, true, info);
            // Locked settings get no star and no reset.
            if (!locked && _canvas.Button(RuneGeometry.Star(compact ? y - 10f : y), "RuneStar:" + id, RuneText("Избранное", "Favourite")))
            {
                // Remove returns false when the id was not starred, so one press toggles the star.
                if (!_favoriteIds.Remove(id)) _favoriteIds.Add(id);
                // Sorted ordinally so the stored text does not depend on the hash set's order.
                _favorites.Value = JsonConvert.SerializeObject(_favoriteIds.OrderBy(x => x, StringComparer.Ordinal).ToList());
            }
            if (!locked && setting.DefaultValue != null && _canvas.Button(RuneGeometry.Reset(compact ? y - 10f : y), "RuneReset:" + id, RuneText("Сбросить", "Reset to default")))
            {
                // A reset is an undo step of its own.
                _history.BeginGesture();
                Write(setting, setting.DefaultValue);
            }
        }

        /// <summary>The control by the setting's type, showing value; every change goes to write.</summary>
        private void DrawValue(SettingEntryBase setting, object value, Box control, Box range, string id, Action<object> write)
        {
            Type type = setting.SettingType;
            AcceptableValueBase acceptable = Acceptable(setting);
            if (type == typeof(bool))
            {
                RunePaint.Toggle(_canvas, control, (bool)value, Locked(setting), _language.Value);
                // One press flips the value as one undo step.
                if (_canvas.Button(control, "RuneToggle:" + id)) { _history.BeginGesture(); write(!(bool)value); }
            }
            // Enums count as numbers by their type code, so they are told apart first.
            else if (type.IsEnum || acceptable != null && !IsRange(acceptable))
            {
                RunePaint.Field(_canvas, control, Convert.ToString(value, CultureInfo.InvariantCulture), true);
                // The dropdown opens 4 px below the control and is as wide as it; the zero height
                // is replaced in OpenPopup by the list's own height.
                if (_canvas.Button(control, "RuneChoice:" + id)) OpenPopup(setting, false, new Box(control.X, control.Bottom + 4f, control.W, 0f), value, write);
            }
            else if (RuneValueParser.IsNumber(type) && IsRange(acceptable))
            {
                // The bounds are converted to double so every numeric type shares one slider path.
                double min = Convert.ToDouble(Member(acceptable, "MinValue")), max = Convert.ToDouble(Member(acceptable, "MaxValue"));
                Event e = Event.current;
                // One press of the slider, however far it is dragged, is one undo step.
                if (GUI.enabled && e.type == EventType.MouseDown && e.button == 0 && _canvas.Hover(range)) _history.BeginGesture();
                // Maps the value to 0..1; for example, 25 in 0..100 gives 0.25.
                float position = (float)((Convert.ToDouble(value) - min) / (max - min));
                float moved = _canvas.Slider(range, "RuneSlider:" + id, position);
                RunePaint.Slider(_canvas, range, moved);
                // Written only when the slider moved, so an idle frame records nothing.
                if (moved != position)
                {
                    double number = min + moved * (max - min);
                    // Integer types are rounded: with a range of 0..10 and the slider at 0.34, 3.4
                    // becomes 3.
                    if (type != typeof(float) && type != typeof(double) && type != typeof(decimal)) number = Math.Round(number);
                    write(Convert.ChangeType(number, type, CultureInfo.InvariantCulture));
                }
                // The text box fills the space from 10 px right of the slider to the control's
                // right edge; typed values are parsed as the setting's type.
                TextControl(new Box(range.Right + 10f, control.Y, control.Right - range.Right - 10f, control.H), "RuneValue:" + id, ValueText(setting, value), text => Parse(setting, text, write));
            }
            else if (RuneValueParser.IsNumber(type))
                TextControl(control, "RuneValue:" + id, ValueText(setting, value), text => Parse(setting, text, write));
            else if (type == typeof(Color))
                TextControl(control, "RuneHex:" + id, "#" + ColorUtility.ToHtmlStringRGBA((Color)value), text =>
                {
                    // An unparsable colour is refused and the current value stays.
                    if (!ColorUtility.TryParseHtmlString(text.Trim(), out Color color)) return false;
                    write(color);
                    return true;
                });
            else if (type.Namespace == "UnityEngine" && type.Name.StartsWith("Vector"))
            {
                // Only the axes the type declares as fields, e.g. x and y for Vector2.
                FieldInfo[] axes = Axes.Select(type.GetField).Where(f => f != null).ToArray();
                // The boxes share the width with 6 px gaps: a 300 px control with three axes gives
                // (300 − 12) / 3 = 96 px each.
                float width = (control.W - 6f * (axes.Length - 1)) / axes.Length;
                for (int i = 0; i < axes.Length; i++)
                {
                    FieldInfo axis = axes[i];
                    TextControl(new Box(control.X + i * (width + 6f), control.Y, width, control.H), "RuneVector:" + axis.Name + ":" + id,
                        Convert.ToString(axis.GetValue(value), CultureInfo.InvariantCulture), text =>
                        {
                            // Each axis is parsed as a float on its own.
                            if (!RuneValueParser.TryParse(text, typeof(float), out object number)) return false;
                            object vector = value;
                            // Only this axis is replaced; the other axes keep the values drawn in
                            // this frame, and the whole vector is written.
                            axis.SetValue(vector, number);
                            write(vector);
                            return true;
                        });
                }
            }
            else if (type == typeof(KeyboardShortcut))
            {
                // The waiting row shows a prompt until CaptureKey takes a key or the wait ends.
                RunePaint.Field(_canvas, control, _captureId == id ? RuneText("Нажмите клавишу · Esc", "Press a key · Esc") : ValueText(setting, value), false, true);
                if (_canvas.Button(control, "RuneKey:" + id))
                {
                    // Only one row waits at a time; pressing another row's field moves the wait
                    // there.
                    _captureId = id;
                    _capture = write;
                }
            }
            else if (type == typeof(string))
                TextControl(control, "RuneDraft:" + id, (string)value, text => Parse(setting, text, write));
            else _canvas.Text(ValueText(setting, value), new Box(control.X, control.Y + 7f, control.W, 26f), 16, RunePaint.TextColor);
        }

        private static bool Parse(SettingEntryBase setting, string text, Action<object> write)
        {
            // A refused parse writes nothing and returns false, so CommitDraft can report it.
            if (!RuneValueParser.TryParse(text, setting.SettingType, out object value)) return false;
            write(value);
            return true;
        }

        /// <summary>A text field whose edit is committed on Enter or when it loses focus; a refused entry keeps the value.</summary>
        private void TextControl(Box box, string name, string value, Func<string, bool> commit)
        {
            Event e = Event.current;
            bool focused = GUI.GetNameOfFocusedControl() == name;
            // Enter commits the draft and clears focus; the event is used so the field does not
            // also handle it.
            if (focused && e.type == EventType.KeyDown && (e.keyCode == KeyCode.Return || e.keyCode == KeyCode.KeypadEnter))
            {
                CommitDraft();
                GUIUtility.keyboardControl = 0;
                e.Use();
            }
            RunePaint.Outline(_canvas, box);
            // While this field owns the draft, its uncommitted text is shown instead of the
            // setting's value.
            string shown = _draftName == name ? _draftText : value ?? "";
            string edited = _canvas.Field(new Box(box.X + 10f, box.Y + (box.H - 23f) / 2f, box.W - 20f, 26f), name, shown);
            // A draft starts on the first edit or as soon as the field gains focus. Taking the
            // draft first commits any other field's draft, so only one draft exists at a time.
            if (edited != shown || _draftName != name && GUI.GetNameOfFocusedControl() == name)
            {
                if (_draftName != name)
                {
                    CommitDraft();
                    // The starting text is kept so that leaving without changes writes nothing.
                    _draftOriginal = shown;
                }
                _draftName = name;
                _draftText = edited;
                // The callback is replaced on every edit, so it holds the latest frame's value and
                // write target.
                _draftCommit = commit;
            }
        }

        private void CommitDraft()
        {
            if (_draftName == null) return;
            string text = _draftText;
            Func<string, bool> commit = _draftCommit;
            // Cleared before committing, so a repeated call returns at once and the field shows
            // the setting's value again.
            _draftName = null;
            // Focusing a field and leaving it unchanged writes and records nothing.
            if (text == _draftOriginal) return;
            // The committed text is one undo step.
            _history.BeginGesture();
            if (!commit(text))
            {
                // The message quotes the refused text; the setting keeps its previous value.
                string refused = RuneText("Значение «" + text + "» не принято; прежнее сохранено.", "The entry \"" + text + "\" was refused; the value is kept.");
                // The spotlight shows its own status line, not the window's.
                if (_spotOpen) _spotStatus = refused; else _status = refused;
            }
        }

        private void OpenPopup(SettingEntryBase setting, bool info, Box anchor, object value = null, Action<object> write = null)
        {
            _popupValue = value;
            _popupWrite = write;
            _popupSetting = setting;
            _popupInfo = info;
            // Every popup starts scrolled to the top.
            _infoScroll = 0f;
            // Dropdown height is 16 px of padding plus 36 px per choice, so four choices give 160.
            // The list's top is then clamped between 98 and the container's height minus 24 minus
            // this height.
            float height = info ? 0f : 16f + Choices(setting).Count * 36f;
            // The list stays inside what it opened over: the spotlight's editor or the window.
            _popup = info ? RuneLayout.InfoPopup(anchor) : new Box(anchor.X, RuneGeometry.Clamp(anchor.Y, 98f, (_spotOpen ? RuneSpotEditorPaint.Window.H : RuneGeometry.Height) - 24f - height), anchor.W, height);
        }

        private bool ClosePopup()
        {
            // Returns false when nothing is open, so Esc can move on.
            if (_popup == null) return false;
            _popup = null;
            // _popupValue and _popupWrite are left as they are; the next OpenPopup overwrites
            // them.
            _popupSetting = null;
            return true;
        }

        /// <summary>The dropdown's entries: a [Flags] enum's flags, an enum's names, or the accepted values.</summary>
        private static List<object> Choices(SettingEntryBase setting)
        {
            Type type = setting.SettingType;
            AcceptableValueBase acceptable = Acceptable(setting);
            // A list of accepted values is used for non-enum types; enums always list their own
            // values.
            if (acceptable != null && !type.IsEnum) return ((Array)Member(acceptable, "AcceptableValues")).Cast<object>().ToList();
            var values = Enum.GetValues(type).Cast<object>();
            // For a [Flags] enum the zero value is left out, since checking it would toggle no
            // bits.
            return (type.IsDefined(typeof(FlagsAttribute), false) ? values.Where(v => RuneEnumBits.Read(v) != 0) : values).ToList();
        }

        /// <summary>The open dropdown or info popup, over the window.</summary>
        private void DrawPopup()
        {
            // Needs _popup to be set.
            Box box = _popup.Value;
            SettingEntryBase setting = _popupSetting;
            // Tips of the disabled window under the popup are not shown.
            GUITooltips.Clear();
            // Presses on the popup do not drag the window.
            _canvas.BlockWindowDrag(box);
            if (_popupInfo)
            {
                RunePaint.Popup(_canvas, box, setting.DispName);
                if (_canvas.Button(new Box(box.Right - 46f, box.Y + 20f, 30f, 30f), "rune-info-close", RuneText("Закрыть · Esc", "Close · Esc"))) ClosePopup();
                RunePaint.Icon(_canvas, "close", new Box(box.Right - 41f, box.Y + 25f, 20f, 20f));
                // Shows the description, RuneGlossary.Explain's text for it, then the limits,
                // wrapped at 58 characters.
                var lines = Wrap((setting.Description ?? "") + RuneGlossary.Explain(setting.Description, Russian) + "\n\n" + Limits(setting), 58);
                var view = new Box(box.X + 24f, box.Y + 70f, box.W - 56f, box.H - 90f);
                // Lines are 24 px apart, so 30 lines span 720 px of content.
                _infoScroll = _canvas.Scroll(view, _infoScroll, lines.Count * 24f, "rune-info-scroll");
                _canvas.PushClip(view);
                for (int i = 0; i < lines.Count; i++) _canvas.Text(lines[i], new Box(view.X, view.Y + i * 24f - _infoScroll, view.W, 24f), 15, RunePaint.TextColor);
                _canvas.PopClip();
                return;
            }
            RunePaint.Popup(_canvas, box, null);
            object value = _popupValue;
            // Flag handling applies only to enum types marked [Flags].
            bool flags = setting.SettingType.IsEnum && setting.SettingType.IsDefined(typeof(FlagsAttribute), false);
            var choices = Choices(setting);
            for (int i = 0; i < choices.Count; i++)
            {
                var item = new Box(box.X + 8f, box.Y + 8f + i * 36f, box.W - 16f, 36f);
                // For flags, bits is the current value and flag the choice's bits.
                ulong bits = flags ? RuneEnumBits.Read(value) : 0, flag = flags ? RuneEnumBits.Read(choices[i]) : 0;
                // A flag is checked only when all its bits are set: value 0b0110 checks choice
                // 0b0010 but not 0b0011.
                bool chosen = flags ? (bits & flag) == flag : Equals(choices[i], value);
                if (chosen) RunePaint.Icon(_canvas, "check", new Box(item.X + 8f, item.Y + 9f, 18f, 18f), RunePaint.TextColor);
                _canvas.Text(Convert.ToString(choices[i], CultureInfo.InvariantCulture), new Box(item.X + 34f, item.Y + 6f, item.W - 40f, 26f), 16, RunePaint.TextColor);
                if (!_canvas.Button(item, "RuneChoice:" + i)) continue;
                _history.BeginGesture();
                // A flag's check toggles its bits; any other pick sets the value and closes the list.
                _popupValue = flags ? Enum.ToObject(setting.SettingType, chosen ? bits & ~flag : bits | flag) : choices[i];
                // _popupValue is updated too, so later clicks in the same open list build on the
                // new bits.
                _popupWrite(_popupValue);
                if (!flags) ClosePopup();
            }
        }

        /// <summary>Breaks text into lines of at most width characters, at spaces.</summary>
        private static List<string> Wrap(string text, int width)
        {
            var lines = new List<string>();
            foreach (string paragraph in text.Split('\n'))
            {
                string line = "";
                foreach (string word in paragraph.Split(' '))
                {
                    // A new line starts when the word plus a space would pass the width; a word
                    // longer than the width stays whole on its own line. With width 10, "alpha
                    // beta gamma" gives "alpha beta" (exactly 10), then "gamma".
                    if (line.Length > 0 && line.Length + 1 + word.Length > width) { lines.Add(line); line = ""; }
                    line = line.Length == 0 ? word : line + " " + word;
                }
                // An empty paragraph still adds an empty line, which keeps blank lines between
                // blocks.
                lines.Add(line);
            }
            return lines;
        }

        /// <summary>The next key press becomes the shortcut, with the modifiers held; Esc cancels before this.</summary>
        private bool CaptureKey(Event e)
        {
            // Not waiting, not a key press, or an event without a key code: the event is left for
            // others.
            if (_capture == null || e.type != EventType.KeyDown || e.keyCode == KeyCode.None) return false;
            var modifiers = new List<KeyCode>();
            // Modifiers are stored as left-side key codes, whichever side was held.
            if ((e.modifiers & EventModifiers.Control) != 0) modifiers.Add(KeyCode.LeftControl);
            if ((e.modifiers & EventModifiers.Shift) != 0) modifiers.Add(KeyCode.LeftShift);
            if ((e.modifiers & EventModifiers.Alt) != 0) modifiers.Add(KeyCode.LeftAlt);
            if ((e.modifiers & EventModifiers.Command) != 0) modifiers.Add(KeyCode.LeftCommand);
            // A modifier pressed alone is swallowed and the wait goes on, so Ctrl and then K
            // becomes Ctrl+K.
            if (modifiers.Contains(e.keyCode) || e.keyCode == KeyCode.RightControl || e.keyCode == KeyCode.RightShift || e.keyCode == KeyCode.RightAlt || e.keyCode == KeyCode.RightCommand) return true;
            _history.BeginGesture();
            // The new shortcut goes to the writer saved by DrawValue as one undo step, and the
            // wait then ends.
            _capture(new KeyboardShortcut(e.keyCode, modifiers.ToArray()));
            EndCapture();
            return true;
        }

        /// <summary>Ends a key capture, taken or not: the row no longer waits for a key.</summary>
        private void EndCapture()
        {
            _capture = null;
            _captureId = null;
        }

        /// <summary>Ctrl/Cmd+Z, Ctrl/Cmd+Y and Ctrl/Cmd+Shift+Z; the status line says what came of it.</summary>
        private bool UndoKeys(Event e)
        {
            // Only Z and Y key presses are considered.
            if (e.type != EventType.KeyDown || e.keyCode != KeyCode.Z && e.keyCode != KeyCode.Y) return false;
            // The action comes from the key, the modifiers, whether a text control has focus and
            // whether the canvas is capturing; None leaves the event alone.
            RuneEditAction action = RuneEditShortcuts.Resolve(e.keyCode == KeyCode.Z ? 'z' : 'y', (e.modifiers & EventModifiers.Control) != 0, (e.modifiers & EventModifiers.Command) != 0,
                (e.modifiers & EventModifiers.Shift) != 0, (e.modifiers & EventModifiers.Alt) != 0, false,
                RuneEditShortcuts.IsTextControl(GUI.GetNameOfFocusedControl()), _canvas.IsCapturing);
            if (action == RuneEditAction.None) return false;
            bool undo = action == RuneEditAction.Undo;
            // Undo and redo keep Write's rule that locked settings are not changed.
            Func<SettingEntryBase, bool> canWrite = s => !Locked(s);
            // Set is called directly rather than through Write, so undo and redo record no new
            // history.
            RuneUndoResult result = undo ? _history.Undo(canWrite, s => s.Get(), (s, v) => s.Set(v)) : _history.Redo(canWrite, s => s.Get(), (s, v) => s.Set(v));
            switch (result)
            {
                case RuneUndoResult.Applied: _status = undo ? RuneText("Изменение отменено.", "Change undone.") : RuneText("Изменение повторено.", "Change redone."); break;
                case RuneUndoResult.Locked: _status = RuneText("Настройка заблокирована.", "The setting is locked."); break;
                case RuneUndoResult.Conflict: _status = RuneText("Настройка изменена в другом месте.", "The setting was changed elsewhere."); break;
                case RuneUndoResult.Rejected: _status = RuneText("Настройка не приняла значение.", "The setting refused the value."); break;
                default: _status = undo ? RuneText("Нечего отменять.", "Nothing to undo.") : RuneText("Нечего повторять.", "Nothing to redo."); break;
            }
            // Every resolved action returns true, including when there was nothing to undo or
            // redo.
            return true;
        }
    }
}
