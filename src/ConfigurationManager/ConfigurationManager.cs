/*
 * Hosts the plug-in. Awake binds its settings, loads the workspace and profile files, and patches
 * the game's input reads so they return false while input is held. Update handles the toggle keys,
 * saves the workspace when it is marked dirty and applies finished lookups. OnGUI places and
 * scales the window, sends Esc and outside presses to the topmost panel before the window, and
 * draws the window disabled under any panel. An unused press on the background then starts a
 * window drag, and the DisplayingWindow setter collects settings on open and ends every drag and
 * capture on close.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using BepInEx;
using BepInEx.Configuration;
using ConfigurationManager.Utilities;
using HarmonyLib;
using RuneConfig.Presentation;
using UnityEngine;

namespace ConfigurationManager
{
    /// <summary>
    /// The plug-in: one window over the design space of RuneGeometry, drawn through one canvas,
    /// placed and scaled on screen, opened by its key and closed by its button, Esc or a press outside.
    /// </summary>
    [BepInPlugin(GUID, SoltafenBrand.Name, Version)]
    public partial class ConfigurationManager : BaseUnityPlugin
    {
        public const string GUID = "soltafen.huginsdesk";
        public const string Version = "1.0.0";

        /// <summary>
        /// Set in Awake and cleared in OnDestroy only by the same instance; static members read it
        /// and fall back when it is null.
        /// </summary>
        private static ConfigurationManager _instance;
        private readonly RuneUnityCanvas _canvas = new RuneUnityCanvas();
        /// <summary>
        /// Holds back the mouse button of a press that closed the window until the button is
        /// released, as BlocksGameInput checks.
        /// </summary>
        private readonly RuneCloseClickGuard _guard = new RuneCloseClickGuard();
        private readonly RuneWindowDrag _drag = new RuneWindowDrag();
        /// <summary>Every write to a setting, from any control, for undo and redo.</summary>
        private readonly RuneEditHistory<SettingEntryBase> _history = new RuneEditHistory<SettingEntryBase>();
        private ConfigEntry<KeyboardShortcut> _toggleKey;
        private ConfigEntry<bool> _lockControls;
        private ConfigEntry<string> _language;
        private ConfigEntry<float> _scale;
        private ConfigEntry<float> _transparency;
        private ConfigEntry<Vector2> _windowPosition;
        private ConfigEntry<bool> _compactRows;
        /// <summary>
        /// Opacity as edited by the slider; it reaches _transparency only on Commit.
        /// </summary>
        private RuneOpacityState _opacity;
        private RuneBrowserState _workspace;
        private Harmony _harmony;
        /// <summary>
        /// Live window corner, which runs ahead of _windowPosition during a drag; a negative
        /// coordinate means the window is centred.
        /// </summary>
        private Vector2 _position;
        private bool _displayingWindow;
        private string _status = "";

        /// <summary>Raised when the window is shown or hidden.</summary>
        public event EventHandler<ValueChangedEventArgs<bool>> DisplayingWindowChanged;

        public bool DisplayingWindow
        {
            get => _displayingWindow;
            set
            {
                // Setting the same value does nothing, so the event fires only on a real change.
                if (_displayingWindow == value) return;
                _displayingWindow = value;
                // Settings are collected and bound again on every open, so profiles see each mod's
                // current entries.
                if (value) { CollectSettings(); BindProfiles(); }
                else
                {
                    _canvas.ReleaseInput();
                    // A drag cut short by closing keeps the place it reached, and a slider drag its value; a tab drag ends.
                    if (_drag.Moved) _windowPosition.Value = _position;
                    _opacity.Commit(value => _transparency.Value = value);
                    _drag.End();
                    _draggedTab = null;
                    EndCapture();
                }
                DisplayingWindowChanged?.Invoke(this, new ValueChangedEventArgs<bool>(value));
            }
        }

        /// <summary>While true, the game's input reads nothing.</summary>
        internal static bool BlocksGameInput =>
            _instance != null && ((_instance._displayingWindow || _instance._spotOpen) && _instance._lockControls.Value || _instance._guard.Blocks(Time.frameCount));

        /// <summary>
        /// Falls back to English while no instance exists.
        /// </summary>
        internal static string RuneText(string ru, string en) => _instance != null && _instance.Russian ? ru : en;

        private bool Russian => _language.Value == "ru";
        private string WorkspacePath => Path.Combine(Paths.ConfigPath, GUID + ".workspace.json");

        private void Awake()
        {
            // Settings are bound before BindFavorites, BindModPages and the opacity state read
            // them; the files load before Harmony patches input.
            _instance = this;
            _toggleKey = Config.Bind("General", "Show config manager", new KeyboardShortcut(KeyCode.F1), "Opens and closes the window.");
            _spotKey = Config.Bind("General", "Spotlight", new KeyboardShortcut(KeyCode.BackQuote), "Opens and closes the spotlight over the game: commands, settings and stat modifiers.");
            _lockControls = Config.Bind("General", "Lock character controls", true, "While the window is open, the game reads no input.");
            _language = Config.Bind("General", "Language", "en", new ConfigDescription("Language of the window.", new AcceptableValueList<string>("en", "ru")));
            _scale = Config.Bind("Window", "Scale", 1f, new ConfigDescription("Largest scale of the window; it is fitted to the screen.", new AcceptableValueRange<float>(0.5f, 2f)));
            _transparency = Config.Bind("Window", "Transparency", RuneOpacity.DefaultTransparency,
                new ConfigDescription("Transparency of the window's background, in percent.", new AcceptableValueRange<float>(0f, RuneOpacity.MaxTransparency)));
            _windowPosition = Config.Bind("Window", "Position", new Vector2(-1f, -1f), "Top-left corner of the window in screen pixels; negative centres it.");
            _compactRows = Config.Bind("Window", "Compact rows", false, "Lower setting rows without descriptions.");
            BindFavorites();
            BindModPages();
            _opacity = new RuneOpacityState(_transparency.Value);
            _position = _windowPosition.Value;
            // A write from the Settings page or an undo moves the window and its background too.
            _transparency.SettingChanged += (sender, args) => _opacity.Reset(_transparency.Value);
            // Keeps _position in step whenever the setting is written, including the write at the
            // end of a drag.
            _windowPosition.SettingChanged += (sender, args) => _position = _windowPosition.Value;
            // A load warning goes to both the status bar and the log.
            _workspace = RuneWorkspaceStore.Load(WorkspacePath, out string warning);
            if (warning != null) ShowStatus(warning);
            LoadProfiles();
            _harmony = new Harmony(GUID);
            _harmony.CreateClassProcessor(typeof(GameInputBlock)).Patch();
            _harmony.CreateClassProcessor(typeof(ConsoleOutputCapture)).Patch();
        }

        private void Update()
        {
            // Polls the guard each frame until the held button is released.
            if (_guard.Button >= 0) _guard.Poll(Input.GetMouseButton(_guard.Button), Time.frameCount);
            if (_toggleKey.Value.IsDown()) DisplayingWindow = !DisplayingWindow;
            if (_spotKey.Value.IsDown()) { if (_spotOpen) CloseSpotlight(); else OpenSpotlight(); }
            // Saving waits while the canvas is capturing, so one drag writes the file once.
            if (_workspaceDirty && !_canvas.IsCapturing) SaveWorkspace();
            // Applies background lookup results on the main thread.
            ApplyLookups();
        }

        private void OnGUI()
        {
            // Nothing is drawn unless the window or the spotlight is open.
            if (!DisplayingWindow && !_spotOpen) return;
            if (RuneTheme.NeedsRebuild) BuildTheme();
            GUI.skin = RuneTheme.Skin;
            Event e = Event.current;
            // Fit takes the screen size and the Scale setting; the result scales both the window
            // box and the GUI matrix.
            float scale = RuneGeometry.Fit(Screen.width, Screen.height, _scale.Value);
            Box window = WindowBox(scale);
            // Read before GUI.matrix is set, so it is in screen pixels; local further down is in
            // design units.
            Vector2 desktop = e.mousePosition;
            // The spotlight is on top of the window, or shown alone.
            if (SpotlightCloses(e)) return;
            if (!DisplayingWindow) { DrawSpotlight(); return; }
            // Esc closes one layer at a time and closes the window only when no layer is open.
            if (e.type == EventType.KeyDown && e.keyCode == KeyCode.Escape)
            {
                if (!CloseTopPanel()) DisplayingWindow = false;
                e.Use();
                return;
            }
            // A press outside the window and the open spotlight closes the window, unless a
            // control currently holds hotControl.
            if (e.type == EventType.MouseDown && RuneOutsideClick.ShouldClose(desktop.x, desktop.y, e.button, GUIUtility.hotControl != 0, window, null, _spotOpen ? SpotBox(out _) : null))
            {
                // The game must not see this button until it is released.
                _guard.Begin(e.button, Time.frameCount);
                DisplayingWindow = false;
                e.Use();
                return;
            }
            if (_drag.Active) DragWindow(e, desktop);

            // Later drawing uses design coordinates, with the origin at the window's corner and
            // the same scale on both axes.
            GUI.matrix = Matrix4x4.TRS(new Vector3(window.X, window.Y, 0f), Quaternion.identity, new Vector3(scale, scale, 1f));
            _canvas.BeginFrame();
            // A text field's edit is committed once it has lost the focus.
            if (_draftName != null && GUI.GetNameOfFocusedControl() != _draftName) CommitDraft();
            Vector2 pointer = e.mousePosition;
            // A panel over the window takes the input; a press outside the mod picker or a popup closes it.
            if (_modPickerOpen && e.type == EventType.MouseDown && !ModPicker.Contains(pointer.x, pointer.y))
            {
                _modPickerOpen = false;
                GUI.FocusControl(null);
                e.Use();
            }
            // ClosePopup's result decides whether the press is consumed.
            if (!_spotOpen && _popup.HasValue && e.type == EventType.MouseDown && !_popup.Value.Contains(pointer.x, pointer.y) && ClosePopup()) e.Use();
            SourceMenuPress(e, pointer);
            // Any open panel disables the window beneath it and keeps keyboard shortcuts from
            // reaching it.
            bool panel = _spotOpen || _helpOpen || _modPickerOpen || _popup.HasValue || _sourceLinks != null || ProfilePanelOpen;
            // A press on the window ends a waiting key capture, so a page that the press leaves gives no key to a row no longer shown.
            if (!panel && e.type == EventType.MouseDown) EndCapture();
            // Key capture, undo keys and browsing are tried in order, and the first one that
            // handles the event consumes it.
            if (!panel && (CaptureKey(e) || UndoKeys(e) || BrowseInput(e))) e.Use();
            GUI.enabled = !panel;
            DrawWindow(new RuneLayout(_workspace.SidebarCollapsed));
            GUI.enabled = true;
            // Panels are drawn after the window so they paint over it: mod picker, popup, source
            // menu, profiles, help, then spotlight.
            if (_modPickerOpen)
            {
                _canvas.BlockWindowDrag(ModPicker);
                DrawModPicker();
            }
            if (!_spotOpen && _popup.HasValue) DrawPopup();
            if (_sourceLinks != null) DrawSourceMenu();
            DrawProfilePanels();
            if (_helpOpen) DrawHelp();
            if (_spotOpen) DrawSpotlight();
            // Controls drawn above took their presses; what is left is background.
            Vector2 local = e.mousePosition;
            // rawType still reports the press after a control has used it, and CanStart is told
            // whether it was used. In the header, only its draggable part starts a drag.
            if (e.rawType == EventType.MouseDown && (!RuneLayout.Header.Contains(local.x, local.y) || RuneLayout.HeaderCanDrag(local.x, local.y))
                && RuneWindowDrag.CanStart(local.x, local.y, e.button, true, e.type == EventType.Used, _canvas.IsCapturing, _canvas.PointerOverControl))
            {
                _drag.Begin(window, desktop.x, desktop.y);
                e.Use();
            }
            GUITooltips.DrawTooltip(RuneGeometry.Width, RuneGeometry.Height);
        }

        private void DrawWindow(RuneLayout layout)
        {
            // Only the shell is faded by the opacity; GUI.color is then restored so the chrome and
            // controls stay opaque.
            Color tint = GUI.color;
            GUI.color = new Color(tint.r, tint.g, tint.b, tint.a * _opacity.Alpha);
            RunePaint.Shell(_canvas, layout);
            GUI.color = tint;
            RunePaint.Chrome(_canvas, _language.Value, _lockControls.Value, _status, _opacity.Value, layout);
            DrawProfileHeader();

            if (_canvas.Button(RuneGeometry.Close, "rune-close", RuneText("Закрыть · Esc", "Close · Esc"))) DisplayingWindow = false;
            if (_canvas.Button(RuneGeometry.Help, "rune-help")) _helpOpen = true;
            if (_canvas.Button(layout.Collapse, "rune-collapse", RuneText("Список модов", "Mod list")))
            {
                _workspace.SidebarCollapsed = !_workspace.SidebarCollapsed;
                _workspaceDirty = true;
            }
            // The slider works in slider units that RuneOpacity converts both ways; Set updates
            // the live value each frame.
            _opacity.Set(RuneOpacity.FromSlider(_canvas.Slider(RuneGeometry.Transparency, "rune-transparency", RuneOpacity.ToSlider(_opacity.Value), true)));
            if (_canvas.Button(RuneGeometry.TransparencyReset, "rune-transparency-reset", RuneText("Сбросить прозрачность", "Reset transparency")))
                _opacity.Set(RuneOpacity.DefaultTransparency);
            // A slider drag is saved once, on release.
            if (!_canvas.IsCapturing) _opacity.Commit(value => _transparency.Value = value);
            if (_canvas.Button(SoltafenBrand.Discord, "rune-discord", "Discord"))
            {
                // The link builder may return null, and then nothing opens.
                string link = SoltafenBrand.DiscordLink(SoltafenBrand.DiscordUrl);
                if (link != null) Application.OpenURL(link);
            }
            DrawBrowser(layout);
            DrawConsole(layout);
        }

        /// <summary>Closes the topmost open panel, one line a panel from the top down; false when none is open.</summary>
        private bool CloseTopPanel()
        {
            // The checks follow the stacking order: help, popup, source menu and profile panels,
            // then key capture, the mod picker and finally the console.
            if (CloseHelp() || ClosePopup() || CloseSourceMenu() || CloseProfilePanel()) return true;
            if (_capture != null)
            {
                EndCapture();
                return true;
            }
            if (!_modPickerOpen) return CloseConsole();
            _modPickerOpen = false;
            GUI.FocusControl(null);
            return true;
        }

        /// <summary>Moves the window with the pointer in screen pixels; the corner is saved on release.</summary>
        private void DragWindow(Event e, Vector2 desktop)
        {
            if (e.type == EventType.MouseDrag)
            {
                // Move keeps the box on screen and reports whether the window moved.
                if (_drag.Move(desktop.x, desktop.y, Screen.width, Screen.height, out Box moved)) _position = new Vector2(moved.X, moved.Y);
                e.Use();
            }
            else if (e.type == EventType.MouseUp)
            {
                if (_drag.Moved) _windowPosition.Value = _position;
                // A press on the background that did not move the window leaves the focused field.
                else GUI.FocusControl(null);
                _drag.End();
                e.Use();
            }
        }

        /// <summary>The window on screen: at the saved corner, or centred, and kept on screen.</summary>
        private Box WindowBox(float scale)
        {
            float width = RuneGeometry.Width * scale, height = RuneGeometry.Height * scale;
            // With a negative saved corner, at scale 1 on a 1920 × 1080 screen the window is
            // centred at ((1920 − Width) / 2, (1080 − Height) / 2), then clamped.
            Vector2 corner = _position.x < 0f || _position.y < 0f ? new Vector2((Screen.width - width) / 2f, (Screen.height - height) / 2f) : _position;
            return RuneLayout.ClampWindow(new Box(corner.x, corner.y, width, height), Screen.width, Screen.height);
        }

        private static void BuildTheme()
        {
            // Runs inside OnGUI, where GUI.skin can be read, whenever the theme asks for a
            // rebuild.
            RuneTheme.Prepare();
            var label = new GUIStyle(GUI.skin.label) { fontSize = 17 };
            RuneTheme.Paint(label, "label", false);
            var button = new GUIStyle(GUI.skin.button) { fontSize = 17 };
            RuneTheme.Paint(button, "control", false);
            RuneTheme.Finish(label, button);
            RuneTheme.ApplySpecialStyles(RuneTheme.Skin.box, RuneTheme.Skin.label, RuneTheme.Skin.horizontalSlider, RuneTheme.Skin.horizontalSliderThumb, RuneTheme.Skin.textField);
        }

        private void SaveWorkspace()
        {
            // Cleared before saving, so a failed save is not retried every frame; the next change
            // marks the workspace dirty again.
            _workspaceDirty = false;
            try { RuneWorkspaceStore.Save(WorkspacePath, _workspace); }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            { ShowStatus(RuneText("Не удалось сохранить рабочую область: ", "Could not save workspace: ") + ex.Message); }
        }

        private void ShowStatus(string message)
        {
            _status = message;
            Logger.LogWarning(message);
        }

        private void OnDestroy()
        {
            // Saves pending workspace changes, removes only this GUID's patches and disposes the
            // theme and brand assets.
            if (_workspaceDirty) SaveWorkspace();
            _harmony?.UnpatchAll(GUID);
            _canvas.Clear();
            RuneTheme.Dispose();
            SoltafenBrandAssets.Dispose();
            // Clears the static only while it still points here, so a newer instance keeps it.
            if (_instance == this) _instance = null;
        }
    }

    /// <summary>Keeps the game's input reads empty while the window blocks them.</summary>
    [HarmonyPatch]
    internal static class GameInputBlock
    {
        /// <summary>
        /// Patches six ZInput read methods, whose results become false while input is blocked.
        /// </summary>
        private static IEnumerable<MethodBase> TargetMethods()
        {
            foreach (string name in new[] { "GetButton", "GetButtonDown", "GetButtonUp", "GetMouseButton", "GetMouseButtonDown", "GetMouseButtonUp" })
                yield return AccessTools.Method(typeof(ZInput), name);
        }

        /// <summary>
        /// Returning false skips the original method and leaves __result false; when not blocked,
        /// the original runs.
        /// </summary>
        private static bool Prefix(ref bool __result)
        {
            if (!ConfigurationManager.BlocksGameInput) return true;
            __result = false;
            return false;
        }
    }
}
