/*
 * Builds and caches the flat IMGUI look: procedurally drawn rounded textures, a font chosen from
 * the OS, and the shared GUIStyle fields and skin made from them. Prepare picks the font once,
 * Finish turns a caller's label and button styles into every named style plus a copy of the active
 * skin, and ApplySpecialStyles then restyles the box, tooltip, slider and text editor styles and
 * copies the slider pair into that skin. Textures, tooltip contents and the canvas are cached in
 * static state until Dispose releases them and clears the ready flag. RuneUndoGuard separately
 * checks a stored value before restoring an earlier one.
 */
namespace ConfigurationManager;
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Shared IMGUI theme: flat textures, fonts and the control styles built from them.
/// </summary>
internal static class RuneTheme
{
    /// <summary>
    /// Set only by Prepare and cleared by Dispose; NeedsRebuild exposes its inverse so callers know
    /// to run Prepare and Finish again.
    /// </summary>
    static bool _ready;
    /// <summary>
    /// Keyed by texture role name, so every style that asks for the same name shares one Texture2D
    /// until Dispose destroys them all.
    /// </summary>
    static readonly Dictionary<string, Texture2D> Textures = new();
    static readonly Dictionary<string, GUIContent> Tips = new();
    static Font _font;
    static Font _bodyFont;
    /// <summary>
    /// True only when _font came from CreateDynamicFontFromOSFont; Dispose destroys the font only
    /// in that case, never a skin or built-in font.
    /// </summary>
    static bool _ownsFont;
    internal static GUISkin Skin;
    internal static GUIStyle Title, Tab, SelectedTab, Heading, Description, Section, Row, Panel, Rail;
    internal static GUIStyle Search, IconStyle, Nav, NavSelected, Small, Tooltip, Field, Dropdown;
    internal static GUIStyle ToggleOn, ToggleOff, Keycap, CompactButton, Footer, RangeThumb;
    internal static GUIStyle Multiline, FlagLabel;
    internal static Color Text = Hex("e6e6e6"), Muted = Hex("aaaaaa"), Accent = Hex("cacaca");
    static readonly RuneUnityCanvas ChildCanvas = new();

    internal static bool NeedsRebuild => !_ready;
    internal static Font Font => _font; internal static Font BodyFont => _bodyFont;
    /// <summary>
    /// TryParseHtmlString leaves the out colour at its default (transparent black) if parsing
    /// fails, and the result is returned anyway.
    /// </summary>
    static Color Hex(string value) { ColorUtility.TryParseHtmlString("#" + value, out var c); return c; }

    internal static Texture2D Texture(string name)
    {
        // Any name is accepted; names matched by none of the checks below get the default fill and
        // stroke.
        if (Textures.TryGetValue(name, out var hit)) return hit;
        var fill = "262626";
        var stroke = "414141";
        // Substring match, so "tab-selected" and any other name containing "selected" take this
        // fill too.
        if (name.Contains("selected") || name == "toggle-on" || name == "fill") { fill = "333333"; }
        if (name == "button-hover") { fill = "383838"; }
        if (name == "button-pressed") { fill = "333333"; }
        if (name == "panel" || name == "header" || name == "row" || name == "section" || name == "scroll-track" || name == "track") { fill = "1d1d1d"; }
        if (name == "thumb" || name == "scroll-thumb")
        {
            // Fill and stroke are equal here, so the thumb textures draw as one solid rounded
            // shape with no outline.
            fill = stroke = "cacaca";
        }
        // HideAndDontSave keeps the texture out of scene saves and unloads, so it lives until
        // Dispose destroys it explicitly.
        var texture = new Texture2D(16, 16, TextureFormat.RGBA32, false) { name = "RuneConfig/Flat/" + name, hideFlags = HideFlags.HideAndDontSave, wrapMode = TextureWrapMode.Clamp, filterMode = FilterMode.Bilinear };
        var fillColor = Hex(fill);
        var strokeColor = Hex(stroke);
        var pixels = new Color[16 * 16];
        for (var y = 0; y < 16; y++)
            for (var x = 0; x < 16; x++)
            {
                // Distance from a rounded rectangle whose flat inner part spans about 4..11 on
                // each axis; inside that core the value is 0.
                var outX = Math.Max(0f, Math.Abs(x - 7.5f) - 3.5f);
                var outY = Math.Max(0f, Math.Abs(y - 7.5f) - 3.5f);
                var outside = (float)Math.Sqrt(outX * outX + outY * outY);
                // Worked numbers: the centre pixel has distance 0, so it is fill at full alpha;
                // pixel (0,7) has distance 4, so it is stroke at alpha 0.5; corner (0,0) has about
                // 5.66, so alpha clamps to 0 and the corner stays transparent.
                var pixel = outside > 3.1f ? strokeColor : fillColor;
                pixel.a *= Mathf.Clamp01(4.5f - outside);
                pixels[y * 16 + x] = pixel;
            }
        texture.SetPixels(pixels);
        // The second argument frees the CPU copy of the pixels, so the texture cannot be read or
        // changed after this call.
        texture.Apply(false, true);
        Textures[name] = texture;
        return texture;
    }

    internal static void Prepare()
    {
        // Prepare runs once per ready cycle; after Dispose it probes fonts again.
        if (_ready) return;
        string[] installed;
        // Prefer an installed OS font that renders both Latin and Cyrillic,
        // then fall back to the current skin font and the built-in font.
        try { installed = Font.GetOSInstalledFontNames(); }
        catch { installed = Array.Empty<string>(); }
        // Candidates receives the installed font names and a flag set when running as a macOS
        // player.
        foreach (var candidate in RuneConfig.Presentation.RuneFontPolicy.Candidates(installed, Application.platform == RuntimePlatform.OSXPlayer))
        {
            Font probe = null;
            try
            {
                probe = Font.CreateDynamicFontFromOSFont(candidate, 22);
                // The sample string mixes Latin letters, Cyrillic letters and digits, so their
                // glyphs are loaded before the checks below.
                probe.RequestCharactersInTexture("RuneConfig AaMЖя12", 22);
                // Accepted only if both a Latin and a Cyrillic glyph exist and 'M' has a positive
                // advance; break leaves the loop before the Destroy below, so only rejected or
                // failed probes are destroyed.
                if (probe.HasCharacter('A') && probe.HasCharacter('Я') && probe.GetCharacterInfo('M', out var metric, 22) && metric.advance > 0) { _font = probe; _ownsFont = true; break; }
            }
            catch (Exception error) { Debug.LogWarning("RuneConfig font probe failed for " + candidate + ": " + error.Message); }
            if (probe) { UnityEngine.Object.Destroy(probe); }
        }
        // Unity allows GUI.skin only inside OnGUI, so Prepare has to be called from there.
        if (!_font) _font = GUI.skin.font;
        if (!_font) _font = Resources.GetBuiltinResource<Font>("LegacyRuntime.ttf");
        _bodyFont = _font;
        // Only the owned OS font gets HideAndDontSave, and Dispose destroys it.
        if (_ownsFont) _font.hideFlags = HideFlags.HideAndDontSave;
        Debug.Log("RuneConfig font: " + (_font ? _font.name : "engine default") + "; dynamic OS font=" + _ownsFont);
        _ready = true;
    }

    static void ClearBackgrounds(GUIStyle style)
    {
        // Each state is replaced by a fresh one keeping only its text colour, which drops any
        // background copied from the source style.
        style.normal = new GUIStyleState { textColor = style.normal.textColor };
        style.hover = new GUIStyleState { textColor = style.hover.textColor };
        style.active = new GUIStyleState { textColor = style.active.textColor };
        style.focused = new GUIStyleState { textColor = style.focused.textColor };
        style.onNormal = new GUIStyleState { textColor = style.onNormal.textColor };
        style.onHover = new GUIStyleState { textColor = style.onHover.textColor };
        style.onActive = new GUIStyleState { textColor = style.onActive.textColor };
        style.onFocused = new GUIStyleState { textColor = style.onFocused.textColor };
    }

    /// <summary>
    /// Absent textures fall back along a fixed chain; for Tab ("tab", "button-hover",
    /// "tab-selected") normal is tab, hover and focused are button-hover, and onNormal, active and
    /// onActive are tab-selected. With only normal given, all eight states share it.
    /// </summary>
    static void Background(GUIStyle style, string normal, string hover = null, string active = null, int border = 4)
    {
        ClearBackgrounds(style);
        style.normal.background = Texture(normal); style.onNormal.background = Texture(active ?? normal);
        style.hover.background = Texture(hover ?? normal); style.onHover.background = Texture(hover ?? active ?? normal);
        style.active.background = Texture(active ?? hover ?? normal); style.onActive.background = Texture(active ?? hover ?? normal);
        style.focused.background = Texture(hover ?? normal); style.onFocused.background = Texture(hover ?? active ?? normal);
        // The border is the nine-slice inset on a 16-pixel texture; border 7 leaves the middle 2
        // pixels to stretch, border 4 leaves 8.
        style.border = new RectOffset(border, border, border, border);
    }

    internal static void Paint(GUIStyle style, string role, bool compact)
    {
        style.font = _bodyFont;
        // Every state, including the on-states, gets the same text colour before role-specific
        // changes.
        foreach (var state in new[] { style.normal, style.hover, style.active, style.onNormal, style.onHover, style.onActive, style.focused, style.onFocused }) state.textColor = Text;
        // Roles other than window, panel, control and selected, such as "label", keep only the
        // font and colour set above.
        if (role == "window")
        {
            ClearBackgrounds(style);
            style.padding = new RectOffset(24, 24, 82, 24);
            return;
        }
        if (role == "panel")
        {
            Background(style, "panel", null, null, 7);
            style.padding = new RectOffset(8, 8, 8, 8);
            return;
        }
        if (role == "control" || role == "selected")
        {
            Background(style, role == "selected" ? "tab-selected" : "field", "button-hover", "button-pressed", 4);
            // compact changes only the vertical padding, 4 against 7 pixels.
            style.padding = new RectOffset(12, 12, compact ? 4 : 7, compact ? 4 : 7);
            style.margin = new RectOffset(2, 2, 2, 2);
        }
    }

    /// <summary>
    /// TextStyle copies _font, so Prepare must have run first; later styles are copied from earlier
    /// ones (Multiline and Dropdown from Field, SelectedTab from Tab, NavSelected from Nav), so
    /// reordering changes what they inherit.
    /// </summary>
    internal static void Finish(GUIStyle label, GUIStyle button)
    {
        Title = TextStyle(label, label.fontSize + 4, Accent);
        Footer = TextStyle(label, label.fontSize, Accent);
        RangeThumb = new GUIStyle(GUIStyle.none) { fixedWidth = 28, fixedHeight = 14 };
        CompactButton = new GUIStyle(button) { padding = new RectOffset(4, 4, 4, 4) };
        Keycap = new GUIStyle(button);
        Background(Keycap, "keycap", "button-hover", "button-pressed", 4);
        Heading = TextStyle(label, Math.Max(30, label.fontSize + 20), Accent);
        Description = TextStyle(label, Math.Max(13, label.fontSize - 4), Muted);
        Description.wordWrap = true;
        Description.font = _bodyFont;
        Small = TextStyle(label, Math.Max(12, label.fontSize - 5), Muted);
        Tab = new GUIStyle(button);
        Background(Tab, "tab", "button-hover", "tab-selected", 7);
        Tab.fixedHeight = 43;
        Tab.padding = new RectOffset(22, 22, 7, 7);
        // Background keeps text colours, so SelectedTab inherits Tab's sizes and padding and only
        // its textures and normal colour differ.
        SelectedTab = new GUIStyle(Tab);
        Background(SelectedTab, "tab-selected", "tab-selected", "tab-selected", 7);
        SelectedTab.normal.textColor = Accent;
        Field = new GUIStyle(button);
        Paint(Field, "control", false);
        Field.alignment = TextAnchor.MiddleLeft;
        Field.wordWrap = false;
        Multiline = new GUIStyle(Field) { wordWrap = true, alignment = TextAnchor.UpperLeft };
        FlagLabel = TextStyle(label, label.fontSize, Text);
        // The 30-pixel left padding leaves room for the 22-pixel checkbox icon that Check draws at
        // the left of the rect.
        FlagLabel.padding = new RectOffset(30, 7, 4, 4);
        Dropdown = new GUIStyle(Field);
        Background(Dropdown, "dropdown", "dropdown", "dropdown", 8);
        Dropdown.padding.right = 32;
        Panel = new GUIStyle(GUIStyle.none);
        Background(Panel, "panel", null, null, 7);
        Rail = new GUIStyle(GUIStyle.none);
        Background(Rail, "header", null, null, 5);
        Row = new GUIStyle(GUIStyle.none) { padding = new RectOffset(16, 14, 8, 8), margin = new RectOffset(0, 0, 2, 2), stretchWidth = true };
        Background(Row, "row", null, null, 6);
        Section = TextStyle(label, label.fontSize + 2, Accent);
        Background(Section, "section", null, null, 6);
        Section.fixedHeight = 40;
        Section.alignment = TextAnchor.MiddleLeft;
        Section.padding = new RectOffset(45, 12, 5, 5);
        Section.margin = new RectOffset(0, 0, 10, 4);
        Search = new GUIStyle(Field) { fixedHeight = 48, padding = new RectOffset(52, 40, 10, 8), fontSize = label.fontSize };
        Background(Search, "search", null, null, 4);
        IconStyle = new GUIStyle(GUIStyle.none) { padding = new RectOffset(), margin = new RectOffset(), fixedWidth = 36, fixedHeight = 36 };
        Nav = TextStyle(label, label.fontSize + 1, Text);
        Nav.alignment = TextAnchor.MiddleLeft;
        Nav.padding = new RectOffset(58, 12, 4, 4);
        // Nav gets only a hover texture, so unselected entries draw no background until hovered.
        Nav.hover.background = Texture("button-hover");
        Nav.border = new RectOffset(7, 7, 7, 7);
        NavSelected = new GUIStyle(Nav);
        Background(NavSelected, "selected", "selected", "selected", 7);
        NavSelected.normal.textColor = Accent;
        Tooltip = TextStyle(label, Math.Max(14, label.fontSize - 3), Text);
        Background(Tooltip, "tooltip", null, null, 6);
        Tooltip.wordWrap = true;
        Tooltip.padding = new RectOffset(14, 14, 12, 12);
        ToggleOn = TextStyle(label, label.fontSize, Text);
        Background(ToggleOn, "toggle-on", null, null, 4);
        ToggleOn.alignment = TextAnchor.MiddleLeft;
        ToggleOn.padding = new RectOffset(12, 12, 0, 0);

        // A skin left from an earlier Finish is destroyed before the current GUI.skin is copied
        // again.
        if (Skin) UnityEngine.Object.Destroy(Skin);
        Skin = UnityEngine.Object.Instantiate(GUI.skin);
        Skin.hideFlags = HideFlags.HideAndDontSave;
        Skin.font = _bodyFont;
        Skin.settings.cursorColor = Accent;
        Skin.settings.selectionColor = new Color(0.75f, 0.75f, 0.75f, 0.28f);
        Skin.button = new GUIStyle(button);
        Skin.label = new GUIStyle(label);
        Skin.textField = new GUIStyle(Field);
        Skin.textArea = new GUIStyle(Field);
        // Scrollbars share the flat track and thumb textures, without arrow buttons.
        Background(Skin.verticalScrollbar, "scroll-track", null, null, 4); Skin.verticalScrollbar.fixedWidth = 12;
        // fixedHeight 0 lets the thumb stretch to the scrolled fraction, while the vertical
        // padding keeps some minimum length.
        Background(Skin.verticalScrollbarThumb, "scroll-thumb", "scroll-thumb", "scroll-thumb", 4); Skin.verticalScrollbarThumb.fixedWidth = 12; Skin.verticalScrollbarThumb.fixedHeight = 0; Skin.verticalScrollbarThumb.padding = new RectOffset(0, 0, 18, 18);
        Skin.verticalScrollbarUpButton = new GUIStyle(GUIStyle.none);
        Skin.verticalScrollbarDownButton = new GUIStyle(GUIStyle.none);
        Background(Skin.horizontalScrollbar, "track", null, null, 4); Skin.horizontalScrollbar.fixedHeight = 12;
        Background(Skin.horizontalScrollbarThumb, "fill", null, null, 4); Skin.horizontalScrollbarThumb.fixedHeight = 12;
        Skin.horizontalScrollbarLeftButton = new GUIStyle(GUIStyle.none);
        Skin.horizontalScrollbarRightButton = new GUIStyle(GUIStyle.none);
        ToggleOff = TextStyle(label, label.fontSize, Muted);
        Background(ToggleOff, "toggle-off", null, null, 4);
        ToggleOff.alignment = TextAnchor.MiddleRight;
        ToggleOff.padding = new RectOffset(12, 12, 0, 0);
    }

    static GUIStyle TextStyle(GUIStyle source, int size, Color color)
    {
        // Padding and margin are zeroed and wrapping and rich text turned off, so each text style
        // starts from the same base.
        var style = new GUIStyle(source) { font = _font, fontSize = size, fontStyle = FontStyle.Normal, padding = new RectOffset(), margin = new RectOffset(), richText = false, wordWrap = false };
        ClearBackgrounds(style);
        // Only normal, hover and active get the colour; the on-states keep whatever the source
        // style had.
        style.normal.textColor = style.hover.textColor = style.active.textColor = color;
        return style;
    }

    /// <summary>
    /// Reads Skin, so it must run after Finish has created it.
    /// </summary>
    internal static void ApplySpecialStyles(GUIStyle box, GUIStyle tooltip, GUIStyle slider, GUIStyle thumb, GUIStyle textEditor)
    {
        // Paint sets padding and font for the box, then Background replaces the panel texture with
        // the tooltip texture.
        Paint(box, "panel", false); Background(box, "tooltip", null, null, 6);
        Paint(tooltip, "label", false); ClearBackgrounds(tooltip); tooltip.font = _bodyFont; tooltip.fontSize = 17; tooltip.padding = new RectOffset(14, 14, 10, 10);
        Background(slider, "track", null, null, 6); slider.fixedHeight = 14; slider.padding = new RectOffset(0, 0, 0, 0);
        slider.margin = new RectOffset(0, 0, 10, 10);
        Background(thumb, "thumb", null, null, 0);
        thumb.fixedWidth = 28;
        thumb.fixedHeight = 14;
        // Overflow draws the thumb 7 pixels above and below its 14-pixel rect, 28 pixels in total,
        // while layout still uses 14.
        thumb.overflow = new RectOffset(0, 0, 7, 7);
        Paint(textEditor, "control", false);
        Skin.horizontalSlider = new GUIStyle(slider); Skin.horizontalSliderThumb = new GUIStyle(thumb);
    }

    internal static void DrawIcon(Rect rect, string name, float alpha = 1f)
    {
        // The caller's alpha is multiplied in and halved again while GUI is disabled, so icons
        // fade with disabled controls; the colour is restored below.
        var restoreColor = GUI.color; GUI.color = new Color(restoreColor.r, restoreColor.g, restoreColor.b, restoreColor.a * alpha * (GUI.enabled ? 1f : 0.5f));
        RuneConfig.Presentation.RunePaint.Icon(ChildCanvas, name, new RuneConfig.Presentation.Box(rect.x, rect.y, rect.width, rect.height), "#aaaaaa");
        GUI.color = restoreColor;
    }

    internal static bool IconButton(Rect rect, string icon, string tooltip, bool enabled = true, float alpha = 1)
    {
        var oldEnabled = GUI.enabled; GUI.enabled = oldEnabled && enabled;
        // One GUIContent is cached per tooltip string so each repaint reuses it instead of
        // allocating.
        if (!Tips.TryGetValue(tooltip, out var tip)) Tips[tooltip] = tip = new GUIContent("", tooltip);
        // Drawn with GUIStyle.none and empty text, so the button is invisible and the icon below
        // is its only visible part.
        var pressed = GUI.Button(rect, tip, GUIStyle.none);
        // Inset 5 pixels on each side: a 42×42 rect gives a 32×32 icon.
        DrawIcon(new Rect(rect.x + 5, rect.y + 5, rect.width - 10, rect.height - 10), icon, alpha);
        global::ConfigurationManager.Utilities.GUITooltips.RegisterRect(rect, tooltip);
        // GUI.enabled is restored so the enabled flag affects only this button.
        GUI.enabled = oldEnabled;
        return pressed;
    }

    internal static bool Check(bool value, string text, params GUILayoutOption[] options)
    {
        var label = new GUIContent(text); var area = GUILayoutUtility.GetRect(label, FlagLabel, options);
        // GUI.Toggle returns the new value, and Check returns that to the caller.
        var pressed = GUI.Toggle(area, value, label, FlagLabel);
        // The 16-pixel check sits 3 pixels inside the 22-pixel box on each side, so it is centred.
        DrawIcon(new Rect(area.x + 2, area.y + 4, 22, 22), "checkbox"); if (value) DrawIcon(new Rect(area.x + 5, area.y + 7, 16, 16), "check");
        return pressed;
    }

    internal static bool ChildFrame(Rect rect, string title)
    {
        RuneConfig.Presentation.RunePaint.FramedWindow(ChildCanvas, new RuneConfig.Presentation.Box(rect.x, rect.y, rect.width, rect.height), title);
        // The close button uses only rect.width, so it lands at the frame's top-right when the
        // frame begins at the current GUI origin; it returns true on the frame the button is
        // clicked.
        return IconButton(new Rect(rect.width - 63, 23, 42, 42), "close", ConfigurationManager.RuneText("Закрыть · Esc", "Close · Esc"));
    }

    internal static void Frame(Rect rect, bool onlyEdges = false) =>
        RuneConfig.Presentation.RunePaint.FramedWindow(ChildCanvas, new RuneConfig.Presentation.Box(rect.x, rect.y, rect.width, rect.height), "");

    internal static void Dispose()
    {
        // Styles built earlier still point at these textures until Finish runs again after
        // Prepare.
        foreach (var texture in Textures.Values) if (texture) UnityEngine.Object.Destroy(texture);
        Textures.Clear(); Tips.Clear(); ChildCanvas.Clear();
        if (_ownsFont && _font) UnityEngine.Object.Destroy(_font);
        _bodyFont = _font = null; _ownsFont = false;
        if (Skin) UnityEngine.Object.Destroy(Skin);
        _ready = false;
    }
}

internal static class RuneUndoGuard
{
    /// <summary>
    /// Restores before only while after is still the stored value. Example: before 3, after 5,
    /// stored 5 writes 3 and returns Applied if 3 reads back; stored 4 returns Conflict with no
    /// write; a write that reads back as something other than 3 returns Rejected.
    /// </summary>
    internal static RuneUndoResult TryUndo(object before, object after,
        Func<bool> canWrite, Func<object> read, Action<object> write)
    {
        if (!canWrite()) return RuneUndoResult.Locked;
        // The static Equals treats two nulls as equal and compares boxed values by value, so value
        // types match by content.
        if (!Equals(read(), after)) return RuneUndoResult.Conflict;
        write(before);
        // Reading again after the write catches a write that was ignored or changed the value.
        return Equals(read(), before) ? RuneUndoResult.Applied : RuneUndoResult.Rejected;
    }
}
