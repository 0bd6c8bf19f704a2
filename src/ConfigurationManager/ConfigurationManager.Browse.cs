using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx;
using BepInEx.Bootstrap;
using BepInEx.Configuration;
using ConfigurationManager.Utilities;
using RuneConfig.Presentation;
using UnityEngine;

namespace ConfigurationManager
{
    /// <summary>Browsing: the settings of every plug-in, the mod list, tabs with their history, sections, search and rows.</summary>
    public partial class ConfigurationManager
    {
        /// <summary>A loaded plug-in with the settings the window lists for it.</summary>
        private sealed class ModEntry
        {
            internal string Guid, Title, Version;
            internal RuneModMetadata Metadata;
            internal Texture2D Icon;
            internal List<SettingEntryBase> Settings = new List<SettingEntryBase>();
        }

        private const float ModRowHeight = 42f, SectionTabHeight = 48f, DocumentTabWidth = 210f;
        private static readonly Box ModPicker = new Box(RuneGeometry.NewTab.Right - 440f, RuneGeometry.NewTab.Bottom + 6f, 440f, 400f);
        private readonly List<ModEntry> _mods = new List<ModEntry>();
        private readonly RuneHistoryGesture _swipe = new RuneHistoryGesture();
        private float _sidebarScrollY;
        private bool _workspaceDirty, _modPickerOpen;
        private string _modPickerSearch = "", _draggedTab;

        /// <summary>Reads every loaded plug-in's config entries and attributed properties; metadata and icons are read once.</summary>
        private void CollectSettings()
        {
            var known = _mods.ToDictionary(m => m.Guid);
            _mods.Clear();
            foreach (var info in Chainloader.PluginInfos.Values.Where(i => i.Instance != null).OrderBy(i => i.Metadata.Name, StringComparer.OrdinalIgnoreCase))
            {
                BaseUnityPlugin plugin = info.Instance;
                if (!known.TryGetValue(info.Metadata.GUID, out ModEntry mod))
                {
                    mod = new ModEntry { Guid = info.Metadata.GUID, Title = info.Metadata.Name, Version = info.Metadata.Version.ToString() };
                    mod.Metadata = RuneModMetadata.Read(mod.Guid, mod.Title, info.Location, Paths.PluginPath);
                    if (mod.Metadata.IconPath != null)
                    {
                        var icon = new Texture2D(2, 2);
                        if (ImageConversion.LoadImage(icon, File.ReadAllBytes(mod.Metadata.IconPath), false)) mod.Icon = icon;
                        else Destroy(icon);
                    }
                }
                var settings = plugin.Config.Select(pair => (SettingEntryBase)new ConfigSettingEntry(pair.Value, plugin));
                var properties = plugin.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public)
                    .Where(p => p.GetCustomAttributes(false).Any(a => a is DisplayNameAttribute || a is DescriptionAttribute || a is CategoryAttribute
                        || a is BrowsableAttribute || a is ReadOnlyAttribute || a is DefaultValueAttribute))
                    .Select(p => (SettingEntryBase)new PropertySettingEntry(plugin, p, plugin));
                mod.Settings = settings.Concat(properties).Where(s => s.Browsable != false).ToList();
                _mods.Add(mod);
            }
        }

        private ModEntry Mod(string guid) => _mods.FirstOrDefault(m => m.Guid == guid);

        private static string Section(SettingEntryBase setting) => setting.Category ?? "";

        private static string ValueText(SettingEntryBase setting) => ValueText(setting, setting.Get());

        private static string ValueText(SettingEntryBase setting, object value) =>
            setting is ConfigSettingEntry ? TomlTypeConverter.ConvertToString(value, setting.SettingType) : Convert.ToString(value, CultureInfo.InvariantCulture);

        /// <summary>The shown mod's settings by section, limited to the page's section and search.</summary>
        private List<IGrouping<string, SettingEntryBase>> Sections(ModEntry mod, RuneTabPage page)
        {
            string search = page.Search.Trim();
            // Filter 1 is the favourites page: the starred settings of every mod, by mod.
            if (page.Filter == 1)
                return _mods.SelectMany(m => m.Settings.Where(s => _favoriteIds.Contains(Identity(s))))
                    .GroupBy(s => Mod(s.PluginInfo.GUID).Title).ToList();
            return mod.Settings
                .Where(s => page.Category == null || Section(s) == page.Category)
                .Where(s => search.Length == 0 || new[] { s.DispName, Section(s), s.Description, ValueText(s) }
                    .Any(text => text != null && text.IndexOf(search, StringComparison.OrdinalIgnoreCase) >= 0))
                .GroupBy(Section).OrderBy(g => g.Key, StringComparer.OrdinalIgnoreCase).ToList();
        }

        /// <summary>Navigates the active tab, or opens the first tab.</summary>
        private void ShowMod(ModEntry mod, string category = null, int filter = 0, string title = null)
        {
            RuneModTab tab = _workspace.Active ?? _workspace.Open(mod.Guid, title ?? mod.Title);
            // A first tab starts at the page shown, with no page before it.
            if (tab.History.Count == 0 && tab.PluginGuid == mod.Guid) { tab.Category = category; tab.Filter = filter; tab.Remember(); }
            else tab.Navigate(mod.Guid, title ?? mod.Title, category, filter);
            _workspaceDirty = true;
        }

        /// <summary>A tab for the mod that stays behind the active one unless activate is set.</summary>
        private void OpenInBackground(ModEntry mod, bool activate)
        {
            string active = _workspace.ActiveId;
            RuneModTab tab = _workspace.Open(mod.Guid, mod.Title, true);
            if (tab == null) return;
            tab.Remember();
            if (!activate && active != null) _workspace.Activate(active);
            _workspaceDirty = true;
        }

        private void Go(int delta)
        {
            if (_workspace.Active != null && _workspace.Active.Go(delta)) _workspaceDirty = true;
        }

        /// <summary>The browser's keys and history buttons; true when the event was one of them.</summary>
        private bool BrowseInput(Event e)
        {
            if (e.type == EventType.MouseDown && (e.button == 3 || e.button == 4))
            {
                Go(e.button == 3 ? -1 : 1);
                return true;
            }
            if (e.type != EventType.KeyDown) return false;
            bool control = (e.modifiers & (EventModifiers.Control | EventModifiers.Command)) != 0;
            bool shift = (e.modifiers & EventModifiers.Shift) != 0, alt = (e.modifiers & EventModifiers.Alt) != 0;
            RuneModTab tab = _workspace.Active;
            if (alt && (e.keyCode == KeyCode.LeftArrow || e.keyCode == KeyCode.RightArrow)) Go(e.keyCode == KeyCode.LeftArrow ? -1 : 1);
            else if ((e.modifiers & EventModifiers.Command) != 0 && (e.keyCode == KeyCode.LeftBracket || e.keyCode == KeyCode.RightBracket))
                Go(e.keyCode == KeyCode.LeftBracket ? -1 : 1);
            else if (!control) return false;
            else if (e.keyCode == KeyCode.F) GUI.FocusControl("searchBox");
            else if (e.keyCode == KeyCode.W) { if (tab != null) _workspace.Close(tab.Id); }
            else if (e.keyCode == KeyCode.T && shift) _workspace.Reopen();
            else if (e.keyCode == KeyCode.T) { _modPickerOpen = true; _modPickerSearch = ""; GUI.FocusControl("tab-mod-search"); }
            else if (e.keyCode == KeyCode.Tab) _workspace.Cycle(shift ? -1 : 1);
            else if (e.keyCode >= KeyCode.Alpha1 && e.keyCode <= KeyCode.Alpha9 && _workspace.Tabs.Count > 0)
                _workspace.Activate(_workspace.Tabs[e.keyCode == KeyCode.Alpha9 ? _workspace.Tabs.Count - 1 : Math.Min(e.keyCode - KeyCode.Alpha1, _workspace.Tabs.Count - 1)].Id);
            else return false;
            _workspaceDirty = true;
            return true;
        }

        private void DrawBrowser(RuneLayout layout)
        {
            RuneModTab tab = _workspace.Active;
            if (_canvas.Button(RuneGeometry.Tools, "rune-tools", RuneText("Настройки этого окна", "This window's settings")) && Mod(GUID) != null) ShowMod(Mod(GUID));
            DrawModList(layout, tab);
            DrawTabs(layout);
            DrawHistoryButtons(layout, tab);
            // Back or Forward may have shown another mod's page, whose scroll must not be clamped to this mod's rows.
            ModEntry shown = tab == null ? null : Mod(tab.PluginGuid);
            if (tab != null)
            {
                string search = _canvas.Field(RuneGeometry.SearchText, "searchBox", tab.Search, 17);
                if (search != tab.Search) { tab.Search = search; _workspaceDirty = true; }
            }
            if (tab == null) return;
            RunePaint.Heading(_canvas, tab.Title, shown == null ? RuneText("Мод не загружен", "Mod not loaded") : tab.Filter == 1 ? "" : "v" + shown.Version, layout);
            if (shown == null) return;
            if (tab.Filter != 1)
            {
                DrawSourceButton(shown.Metadata);
                DrawSections(layout, tab, shown);
            }
            // The console, when open, takes the body's place.
            if (!_workspace.ConsoleOpen) DrawBody(layout, tab, shown);
        }

        private void DrawModList(RuneLayout layout, RuneModTab tab)
        {
            Box list = layout.Mods;
            float scroll = _canvas.Scroll(list, tab?.SidebarScrollY ?? _sidebarScrollY, (_mods.Count + 1) * ModRowHeight, "rune-mods");
            if (tab != null && scroll != tab.SidebarScrollY) { tab.SidebarScrollY = scroll; _workspaceDirty = true; }
            _sidebarScrollY = scroll;
            Event e = Event.current;
            _canvas.PushClip(list);
            var favorites = new Box(list.X, list.Y - scroll, list.W, ModRowHeight);
            RunePaint.Navigation(_canvas, favorites, layout.Collapsed ? null : RuneText("Избранное", "Favourites"), "star", tab != null && tab.Filter == 1);
            if (_canvas.Button(favorites, "rune-favorites", layout.Collapsed ? RuneText("Избранное", "Favourites") : null) && Mod(GUID) != null)
                ShowMod(Mod(GUID), null, 1, RuneText("Избранное", "Favourites"));
            for (int i = 0; i < _mods.Count; i++)
            {
                ModEntry mod = _mods[i];
                var row = new Box(list.X, list.Y + (i + 1) * ModRowHeight - scroll, list.W, ModRowHeight);
                // Only the icons fit while the column is collapsed.
                ModNavigation(row, layout.Collapsed ? null : mod.Title, mod, tab != null && tab.PluginGuid == mod.Guid);
                if (GUI.enabled && e.type == EventType.MouseDown && e.button == 2 && _canvas.Hover(row))
                {
                    OpenInBackground(mod, (e.modifiers & EventModifiers.Shift) != 0);
                    e.Use();
                }
                else if (_canvas.Button(row, "rune-mod-" + mod.Guid, layout.Collapsed ? mod.Title : null))
                {
                    if ((e.modifiers & (EventModifiers.Control | EventModifiers.Command)) != 0) OpenInBackground(mod, (e.modifiers & EventModifiers.Shift) != 0);
                    else ShowMod(mod);
                }
            }
            _canvas.PopClip();
        }

        /// <summary>A navigation row with the mod's package icon, or the generic one when it has none.</summary>
        private void ModNavigation(Box row, string label, ModEntry mod, bool selected)
        {
            RunePaint.Navigation(_canvas, row, label, mod.Icon ? null : "all-mods", selected);
            if (mod.Icon) _canvas.Texture(mod.Icon, new Box(row.X + 14f, row.Y + 9f, 24f, 24f));
        }

        private void DrawTabs(RuneLayout layout)
        {
            Box strip = layout.ModTabs;
            Event e = Event.current;
            float width = _workspace.Tabs.Count * (DocumentTabWidth + 6f);
            if (GUI.enabled && e.type == EventType.ScrollWheel && _canvas.Hover(strip))
            {
                _workspace.StripScroll = RuneGeometry.Clamp(_workspace.StripScroll + (e.delta.y + e.delta.x) * 32f, 0f, Math.Max(0f, width - strip.W));
                _workspaceDirty = true;
                e.Use();
            }
            float scroll = RuneGeometry.Clamp(_workspace.StripScroll, 0f, Math.Max(0f, width - strip.W));
            _canvas.PushClip(strip);
            foreach (RuneModTab tab in _workspace.Tabs.ToList())
            {
                int index = _workspace.Tabs.IndexOf(tab);
                var box = new Box(strip.X + index * (DocumentTabWidth + 6f) - scroll, strip.Y, DocumentTabWidth, strip.H);
                RunePaint.DocumentTab(_canvas, box, tab.Title, tab.Id == _workspace.ActiveId, Mod(tab.PluginGuid) == null);
                if (_canvas.Button(new Box(box.Right - 31f, box.Y + 9f, 24f, 24f), "rune-tab-close-" + tab.Id, RuneText("Закрыть вкладку · Ctrl+W", "Close tab · Ctrl+W"))
                    || GUI.enabled && e.type == EventType.MouseDown && e.button == 2 && _canvas.Hover(box))
                {
                    _workspace.Close(tab.Id);
                    _workspaceDirty = true;
                    if (e.type == EventType.MouseDown) e.Use();
                    continue;
                }
                _canvas.BlockWindowDrag(box);
                if (GUI.enabled && e.type == EventType.MouseDown && e.button == 0 && _canvas.Hover(box))
                {
                    _workspace.Activate(tab.Id);
                    _draggedTab = tab.Id;
                    _workspaceDirty = true;
                    e.Use();
                }
            }
            if (_draggedTab != null && e.type == EventType.MouseDrag)
            {
                Vector2 pointer = e.mousePosition + new Vector2(strip.X, strip.Y);
                if (_workspace.Move(_draggedTab, (int)Math.Floor((pointer.x - strip.X + scroll) / (DocumentTabWidth + 6f)))) _workspaceDirty = true;
                e.Use();
            }
            else if (_draggedTab != null && e.type == EventType.MouseUp) _draggedTab = null;
            _canvas.PopClip();
            if (_canvas.Button(RuneGeometry.NewTab, "rune-new-tab", RuneText("Новая вкладка · Ctrl+T", "New tab · Ctrl+T")))
            {
                _modPickerOpen = true;
                _modPickerSearch = "";
                GUI.FocusControl("tab-mod-search");
            }
            RunePaint.Icon(_canvas, "plus", RuneGeometry.NewTab.Inset(9f), RunePaint.Description);
        }

        private void DrawHistoryButtons(RuneLayout layout, RuneModTab tab)
        {
            foreach (int delta in new[] { -1, 1 })
            {
                Box box = delta < 0 ? layout.Back : layout.Forward;
                bool can = tab != null && tab.CanGo(delta);
                RunePaint.Icon(_canvas, delta < 0 ? "back" : "forward", box.Inset(6f), can ? RunePaint.TextColor : "#555555");
                if (_canvas.Button(box, delta < 0 ? "rune-back" : "rune-forward", delta < 0 ? RuneText("Назад · Alt+←", "Back · Alt+←") : RuneText("Вперёд · Alt+→", "Forward · Alt+→")) && can)
                    Go(delta);
            }
        }

        private void DrawSections(RuneLayout layout, RuneModTab tab, ModEntry mod)
        {
            Box column = layout.Sections;
            var names = new List<string> { null };
            names.AddRange(mod.Settings.Select(Section).Distinct().OrderBy(s => s, StringComparer.OrdinalIgnoreCase));
            float scroll = _canvas.Scroll(column, tab.SectionScrollY, names.Count * SectionTabHeight, "rune-sections");
            if (scroll != tab.SectionScrollY) { tab.SectionScrollY = scroll; _workspaceDirty = true; }
            _canvas.PushClip(column);
            for (int i = 0; i < names.Count; i++)
            {
                var box = new Box(column.X, column.Y + i * SectionTabHeight - scroll, column.W, SectionTabHeight);
                RunePaint.Tab(_canvas, box, names[i] ?? RuneText("Все разделы", "All sections"), tab.Category == names[i]);
                if (_canvas.Button(box, "rune-section-tab-" + names[i])) ShowMod(mod, names[i]);
            }
            _canvas.PopClip();
        }

        private void DrawBody(RuneLayout layout, RuneModTab tab, ModEntry mod)
        {
            Box body = layout.Body;
            Event e = Event.current;
            float rowHeight = _compactRows.Value ? RuneGeometry.CompactRowHeight : RuneGeometry.RowHeight;
            var sections = Sections(mod, tab);
            float height = sections.Sum(g => RuneGeometry.SectionHeight + RuneGeometry.SectionGap + (Collapsed(tab, g.Key) ? 0f : g.Count() * rowHeight));
            // A clearly horizontal wheel swipe over the body goes back or forward once per gesture.
            if (GUI.enabled && e.type == EventType.ScrollWheel && _canvas.Hover(body) && Math.Abs(e.delta.x) > Math.Abs(e.delta.y) * 2f)
            {
                int delta = _swipe.Feed(e.delta.x, e.delta.y, Time.time);
                if (delta != 0) Go(delta);
                e.Use();
                // The page it goes to is drawn from the next event, so its scroll is not clamped to this page's rows.
                if (delta != 0) return;
            }
            float scroll = _canvas.Scroll(body, tab.ScrollY, height, "rune-body");
            if (scroll != tab.ScrollY) { tab.ScrollY = scroll; _workspaceDirty = true; }
            _canvas.PushClip(body);
            float y = body.Y - scroll;
            foreach (var section in sections)
            {
                bool collapsed = Collapsed(tab, section.Key);
                var header = new Box(body.X, y, body.W, RuneGeometry.SectionHeight);
                RunePaint.Section(_canvas, header, section.Key, collapsed);
                if (_canvas.Button(header, "rune-section-" + section.Key))
                {
                    tab.Collapsed[section.Key] = !collapsed;
                    _workspaceDirty = true;
                }
                y += RuneGeometry.SectionHeight;
                if (!collapsed)
                    foreach (SettingEntryBase setting in section)
                    {
                        if (y + rowHeight > body.Y && y < body.Bottom) DrawRow(new Box(body.X, y, body.W, rowHeight), setting);
                        y += rowHeight;
                    }
                y += RuneGeometry.SectionGap;
            }
            _canvas.PopClip();
        }

        private static bool Collapsed(RuneTabPage page, string section) => page.Collapsed.TryGetValue(section, out bool collapsed) && collapsed;

        private void DrawRow(Box row, SettingEntryBase setting)
        {
            bool compact = _compactRows.Value;
            RunePaint.Row(_canvas, row, setting.DispName, setting.Description, compact, _canvas.Hover(row));
            DrawControl(row, setting);
            EditOnRightClick(row, setting);
        }

        /// <summary>The new tab's mod picker: a filter field over the mod names; a pick opens and activates that mod's tab.</summary>
        private void DrawModPicker()
        {
            // Tips of the disabled window under the picker are not shown.
            GUITooltips.Clear();
            RunePaint.Popup(_canvas, ModPicker, RuneText("Открыть мод", "Open a mod"));
            var field = new Box(ModPicker.X + 24f, ModPicker.Y + 70f, ModPicker.W - 48f, 38f);
            RunePaint.Outline(_canvas, field);
            _modPickerSearch = _canvas.Field(field.Inset(6f), "tab-mod-search", _modPickerSearch);
            var list = new Box(ModPicker.X + 16f, ModPicker.Y + 120f, ModPicker.W - 32f, ModPicker.H - 136f);
            _canvas.PushClip(list);
            float y = list.Y;
            foreach (ModEntry mod in _mods.Where(m => m.Title.IndexOf(_modPickerSearch.Trim(), StringComparison.OrdinalIgnoreCase) >= 0))
            {
                var row = new Box(list.X, y, list.W, ModRowHeight);
                ModNavigation(row, mod.Title, mod, false);
                if (_canvas.Button(row, "rune-pick-" + mod.Guid))
                {
                    _workspace.Open(mod.Guid, mod.Title)?.Remember();
                    _modPickerOpen = false;
                    _workspaceDirty = true;
                }
                y += ModRowHeight;
            }
            _canvas.PopClip();
        }
    }
}
