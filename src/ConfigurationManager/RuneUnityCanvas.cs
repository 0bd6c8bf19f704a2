/*
 * Provides three helpers: an IMGUI canvas that paints boxes, lines, text and images and runs
 * buttons, text fields, sliders and scroll bars; a parser that turns edited text into typed
 * values; and a JSON store for the browser workspace with a backup copy. Each GUI pass starts with
 * BeginFrame, and PushClip/PopClip calls must pair so the origin and clip stacks stay in step. All
 * widgets share the canvas's pointer grab (_captured) and the keyboard focus snapshot. Paint calls
 * draw only on Repaint events. Text styles and line textures stay cached until Clear.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using ConfigurationManager.Utilities;
using Newtonsoft.Json;
using RuneConfig.Presentation;
using UnityEngine;

namespace ConfigurationManager
{
    internal sealed class RuneUnityCanvas : IRuneCanvas
    {
        /// <summary>
        /// Cache key for a text style. Two keys are equal only when size, color, font and align all
        /// match.
        /// </summary>
        private struct StyleKey : IEquatable<StyleKey>
        {
            private readonly int size;
            private readonly string color, font, align;
            internal StyleKey(int size, string color, string font, string align)
            { this.size = size; this.color = color; this.font = font; this.align = align; }
            public bool Equals(StyleKey other) => size == other.size && color == other.color && font == other.font && align == other.align;
            public override bool Equals(object obj) => obj is StyleKey other && Equals(other);
            public override int GetHashCode() => (((size * 397) ^ color.GetHashCode()) * 397 ^ font.GetHashCode()) * 397 ^ align.GetHashCode();
        }
        /// <summary>
        /// One GUIStyle per distinct key, kept until Clear.
        /// </summary>
        private readonly Dictionary<StyleKey, GUIStyle> _text = new Dictionary<StyleKey, GUIStyle>();
        /// <summary>
        /// Clip boxes in absolute coordinates. Hover requires the pointer to lie inside every box
        /// on the stack, not just the top one.
        /// </summary>
        private readonly Stack<Box> _clips = new Stack<Box>();
        /// <summary>
        /// Holds the origin of each enclosing group so PopClip can restore it.
        /// </summary>
        private readonly Stack<Vector2> _origins = new Stack<Vector2>();
        /// <summary>
        /// Absolute top-left of the current GUI group. Inside BeginGroup, Unity coordinates are
        /// group-relative, so absolute Boxes are shifted by this value.
        /// </summary>
        private Vector2 _origin;
        /// <summary>
        /// _captured is the control id this canvas gave hotControl to, or 0. _keys is the keyboard
        /// control id at the start of the pass.
        /// </summary>
        private int _captured, _keys;
        /// <summary>
        /// Name of the focused control at the start of the pass. Field uses it to keep focus on the
        /// right field.
        /// </summary>
        private string _keysName;
        internal bool IsEditingText { get; private set; }
        /// <summary>
        /// True only while the control this canvas grabbed still holds hotControl.
        /// </summary>
        internal bool IsCapturing => _captured != 0 && GUIUtility.hotControl == _captured;
        internal bool PointerOverControl { get; private set; }

        /// <summary>
        /// Must run before any widget in a pass. It clears the per-pass flags and records the focus
        /// snapshot that Field compares against.
        /// </summary>
        internal void BeginFrame()
        {
            IsEditingText = false;
            PointerOverControl = false;
            _keys = GUIUtility.keyboardControl;
            _keysName = GUI.GetNameOfFocusedControl();
        }

        /// <summary>
        /// Once set, PointerOverControl stays true for the rest of the pass.
        /// </summary>
        internal void BlockWindowDrag(Box rect)
        {
            if (Hover(rect)) PointerOverControl = true;
        }

        /// <summary>
        /// Clears hotControl only if the grab is still this canvas's, so another control's grab is
        /// left alone. The local record is cleared either way.
        /// </summary>
        internal void ReleaseInput()
        {
            if (_captured != 0 && GUIUtility.hotControl == _captured) GUIUtility.hotControl = 0;
            _captured = 0;
        }

        /// <summary>
        /// Example: with origin (100,50), a Box at (120,60,30,10) becomes Rect (20,10,30,10).
        /// </summary>
        internal Rect Local(Box b) => new Rect(b.X - _origin.x, b.Y - _origin.y, b.W, b.H);

        /// <summary>
        /// Adding the origin turns the group-relative mouse position back into the absolute space
        /// that Boxes use.
        /// </summary>
        internal bool Hover(Box b)
        {
            Vector2 p = Event.current.mousePosition + _origin;
            if (!b.Contains(p.x, p.y)) return false;
            foreach (var clip in _clips) if (!clip.Contains(p.x, p.y)) return false;
            return true;
        }
        /// <summary>
        /// A font other than "heading" gets the body font. An align other than "center" or "right"
        /// falls back to upper-left.
        /// </summary>
        internal GUIStyle TextStyle(int size, string color, string font = "body", string align = "left")
        {
            var key = new StyleKey(size, color, font, align);
            if (_text.TryGetValue(key, out var cached)) return cached;
            var c = Tint(color);
            cached = new GUIStyle(GUIStyle.none)
            {
                font = font == "heading" ? RuneTheme.Font : RuneTheme.BodyFont,
                fontSize = size,
                fontStyle = font == "heading" ? FontStyle.Bold : FontStyle.Normal,
                alignment = align == "center" ? TextAnchor.UpperCenter : align == "right" ? TextAnchor.UpperRight : TextAnchor.UpperLeft,
                clipping = TextClipping.Clip,
                richText = false,
                wordWrap = false,
                padding = new RectOffset(),
                margin = new RectOffset()
            };
            // All four states share one color, so text does not change color on hover or focus.
            cached.normal.textColor = cached.hover.textColor = cached.active.textColor = cached.focused.textColor = c;
            _text[key] = cached;
            return cached;
        }
        /// <summary>
        /// The last argument is the corner radius: no border, corners rounded by 5.
        /// </summary>
        internal void Texture(Texture2D texture, Box rect)
        {
            if (Event.current.type != EventType.Repaint) return;
            GUI.DrawTexture(Local(rect), texture, ScaleMode.ScaleToFit, true, 0f, GUI.color, 0f, 5f);
        }

        /// <summary>
        /// Two named brand assets are drawn from their own textures. Every other name goes to
        /// RunePaint.Icon, which gets a dimmer tint when opacity is below 0.6.
        /// </summary>
        public void Image(string asset, Box destination, Box? source = null, float opacity = 1f, float radius = 0f)
        {
            if (Event.current.type != EventType.Repaint) return;
            if (asset == "soltafen-raven" || asset == "discord-mark")
            {
                var art = SoltafenBrandAssets.Get(asset);
                // Unity's object bool test is false for a missing texture. In that case a centred
                // letter is drawn in its place.
                if (!art)
                {
                    Text(asset == "soltafen-raven" ? "H" : "D", destination,
                        asset == "soltafen-raven" ? 13 : 16, "#E6E6E6", "heading", "center");
                    return;
                }
                // GUI.color is global state, so the finally block puts it back even if drawing
                // throws.
                Color previous = GUI.color;
                try
                {
                    GUI.color = new Color(previous.r, previous.g, previous.b, previous.a * opacity);
                    GUI.DrawTexture(Local(destination), art, ScaleMode.ScaleToFit, true);
                }
                finally { GUI.color = previous; }
                return;
            }
            RunePaint.Icon(this, asset, destination, opacity < 0.6f ? "#787878" : "#AAAAAA");
        }
        /// <summary>
        /// A filled rounded rectangle made from the white texture: border width 0 and the given
        /// corner radius. Empty or negative boxes draw nothing.
        /// </summary>
        public void Round(Box rect, string color, float radius = 6f, float opacity = 1f)
        {
            if (Event.current.type != EventType.Repaint || rect.W <= 0f || rect.H <= 0f) return;
            Color c = DrawTint(Tint(color) * GUI.color);
            c.a *= opacity;
            GUI.DrawTexture(Local(rect), Texture2D.whiteTexture, ScaleMode.StretchToFill, true, 0f, c, 0f, radius);
        }
        /// <summary>
        /// Same as Round, but a border width of 1 paints only the outline.
        /// </summary>
        public void Stroke(Box rect, string color, float radius = 7f, float opacity = 1f)
        {
            if (Event.current.type != EventType.Repaint || rect.W <= 0f || rect.H <= 0f) return;
            Color c = DrawTint(Tint(color) * GUI.color);
            c.a *= opacity;
            GUI.DrawTexture(Local(rect), Texture2D.whiteTexture, ScaleMode.StretchToFill, true, 0f, c, 1f, radius);
        }
        /// <summary>
        /// Keyed on the direction vector and width, not on position, so equal-shaped segments
        /// anywhere share one texture. Values are rounded to 1/64 px; for example dx 10.004 gives
        /// round(640.256)=640, the same key as 10.0.
        /// </summary>
        private struct LineKey : IEquatable<LineKey>
        {
            internal readonly int X, Y, Width;
            internal LineKey(float x, float y, float width)
            {
                X = (int)Math.Round(x * 64f);
                Y = (int)Math.Round(y * 64f);
                Width = (int)Math.Round(width * 64f);
            }
            public bool Equals(LineKey other) => X == other.X && Y == other.Y && Width == other.Width;
            public override bool Equals(object value) => value is LineKey other && Equals(other);
            public override int GetHashCode() => (X * 397 ^ Y) * 397 ^ Width;
        }
        /// <summary>
        /// Pairs the line texture with the mask that gives its placement offset and drawn size.
        /// </summary>
        private sealed class CachedLine
        {
            internal Texture2D Texture;
            internal RuneLineMask Mask;
        }
        /// <summary>
        /// Grows by one texture per distinct line shape until Clear destroys them.
        /// </summary>
        private readonly Dictionary<LineKey, CachedLine> _lines = new Dictionary<LineKey, CachedLine>();
        /// <summary>
        /// Lines shorter than about 0.003 px draw nothing. Axis-aligned lines become plain fills
        /// centred on the line: (0,10)→(20,10) at width 2 gives Box(0,9,20,2). Diagonal lines use a
        /// cached alpha-mask texture.
        /// </summary>
        public void Line(float x1, float y1, float x2, float y2, string color, float width = 1.5f)
        {
            if (Event.current.type != EventType.Repaint) return;
            float dx = x2 - x1, dy = y2 - y1;
            if (dx * dx + dy * dy < 1e-5f) return;
            if (Math.Abs(dy) < 0.001f)
            {
                Fill(new Box(Math.Min(x1, x2), y1 - width / 2f, Math.Abs(dx), width), color);
                return;
            }
            if (Math.Abs(dx) < 0.001f)
            {
                Fill(new Box(x1 - width / 2f, Math.Min(y1, y2), width, Math.Abs(dy)), color);
                return;
            }
            var key = new LineKey(dx, dy, width);
            if (!_lines.TryGetValue(key, out var entry))
            {
                // The mask is built from the rounded key values, not the caller's floats, so the
                // texture matches every line that shares the key.
                var mask = RuneLineMask.Create(key.X / 64f, key.Y / 64f, key.Width / 64f, 2f);
                var texture = new Texture2D(mask.Width, mask.Height, TextureFormat.RGBA32, false);
                texture.name = "RuneConfig line";
                texture.hideFlags = HideFlags.HideAndDontSave;
                texture.filterMode = FilterMode.Bilinear;
                texture.wrapMode = TextureWrapMode.Clamp;
                var pixels = new Color32[mask.Alpha.Length];
                // White pixels carry the mask's alpha, so GUI.color alone sets the line's color.
                for (int i = 0; i < pixels.Length; i++)
                    pixels[i] = new Color32(255, 255, 255, mask.Alpha[i]);
                texture.SetPixels32(pixels);
                // No mipmaps, and the CPU-side pixel copy is released once uploaded.
                texture.Apply(false, true);
                entry = new CachedLine { Texture = texture, Mask = mask };
                _lines.Add(key, entry);
            }
            Color previous = GUI.color;
            try
            {
                GUI.color = DrawTint(Tint(color) * previous);
                // The texture is placed at the start point plus the mask's offset, at its logical
                // size.
                GUI.DrawTexture(Local(new Box(x1 + entry.Mask.OffsetX, y1 + entry.Mask.OffsetY,
                    entry.Mask.LogicalWidth, entry.Mask.LogicalHeight)), entry.Texture);
            }
            finally { GUI.color = previous; }
        }
        /// <summary>
        /// Converts gamma colors to linear when the project renders in linear space, and leaves
        /// them unchanged otherwise.
        /// </summary>
        private static Color DrawTint(Color value)
            => QualitySettings.activeColorSpace == ColorSpace.Linear ? value.linear : value;
        /// <summary>
        /// Static, so it is shared by all canvases and not emptied by Clear.
        /// </summary>
        private static readonly Dictionary<string, Color> Colors = new Dictionary<string, Color>();
        private static Color Tint(string value)
        {
            // A string that fails to parse is cached too, so it is not parsed again.
            if (!Colors.TryGetValue(value, out Color c)) { ColorUtility.TryParseHtmlString(value, out c); Colors[value] = c; }
            return c;
        }
        /// <summary>
        /// The caller's color is multiplied by the current GUI.color, and GUI.color is restored
        /// after the draw.
        /// </summary>
        public void Fill(Box rect, string color, float opacity = 1f)
        {
            if (Event.current.type != EventType.Repaint) return;
            var previous = GUI.color;
            var c = DrawTint(Tint(color) * previous); c.a *= opacity;
            GUI.color = c;
            GUI.DrawTexture(Local(rect), Texture2D.whiteTexture);
            GUI.color = previous;
        }
        /// <summary>
        /// A null string draws as empty text.
        /// </summary>
        public void Text(string text, Box rect, int size, string color, string font = "body", string align = "left")
        {
            if (Event.current.type != EventType.Repaint) return;
            GUI.Label(Local(rect), text ?? "", TextStyle(size, color, font, align));
        }
        /// <summary>
        /// Local must run against the outer origin before _origin changes, so the group rect lands
        /// in the parent's space.
        /// </summary>
        public void PushClip(Box rect)
        {
            GUI.BeginGroup(Local(rect));
            _origins.Push(_origin);
            _origin = new Vector2(rect.X, rect.Y);
            _clips.Push(rect);
        }
        /// <summary>
        /// Undoes PushClip in mirror order. Calling it without a matching push leaves the stacks
        /// empty and throws.
        /// </summary>
        public void PopClip()
        {
            GUI.EndGroup();
            _clips.Pop();
            _origin = _origins.Pop();
        }
        /// <summary>
        /// The control id comes from the name's hash. A press grabs the pointer and keyboard focus.
        /// A click counts only if the release is still over the button, or if Return or Space is
        /// pressed while it has focus. A release is handled even when the GUI is disabled, so the
        /// grab is always let go.
        /// </summary>
        internal bool Button(Box rect, string name, string tooltip = null)
        {
            BlockWindowDrag(rect); GUI.SetNextControlName(name);
            int id = GUIUtility.GetControlID(name.GetHashCode(), FocusType.Keyboard, Local(rect));
            bool clicked = false; Event e = Event.current;
            if (GUI.enabled && e.type == EventType.MouseDown && e.button == 0 && Hover(rect))
            {
                GUIUtility.hotControl = id; GUIUtility.keyboardControl = id; IsEditingText = false;
                _captured = id; e.Use();
            }
            else if (e.type == EventType.MouseUp && GUIUtility.hotControl == id)
            { clicked = GUI.enabled && Hover(rect); GUIUtility.hotControl = 0; _captured = 0; e.Use(); }
            else if (GUI.enabled && GUIUtility.keyboardControl == id && e.type == EventType.KeyDown)
            { if (e.keyCode == KeyCode.Return || e.keyCode == KeyCode.Space) { clicked = true; e.Use(); } }
            // Focus underline, 7 px in from each side, 3 px above the bottom edge.
            if (GUI.enabled && GUIUtility.keyboardControl == id) Fill(new Box(rect.X + 7f, rect.Bottom - 3f, rect.W - 14f, 1f), "#CACACA", 0.70f);
            if (Hover(rect))
            {
                // Faint hover highlight, shown only while the GUI is enabled.
                if (GUI.enabled) Round(rect.Inset(2f), "#FFFFFF", 4f, 0.035f);
                if (!string.IsNullOrEmpty(tooltip)) GUITooltips.RegisterRect(Local(rect), tooltip);
            }
            return clicked;
        }
        internal void Tip(Box rect, string text)
        { if (Hover(rect)) GUITooltips.RegisterRect(Local(rect), text); }

        internal string Field(Box rect, string name, string value, int size = 17, bool centered = false)
        {
            BlockWindowDrag(rect); GUI.SetNextControlName(name);
            var style = TextStyle(size, "#E6E6E6", "body", centered ? "center" : "left");
            // hotControl is recorded before TextField so a grab the field takes during this call
            // can be detected.
            int hot = GUIUtility.hotControl;
            string result = GUI.TextField(Local(rect), value ?? "", style);
            // A press on the field takes the pointer until its release; the grab is this canvas's to release.
            if (GUIUtility.hotControl != hot && GUIUtility.hotControl != 0) _captured = GUIUtility.hotControl;
            // Rows scrolled in or out renumber the fields after them, so an id can move to another
            // field: the keys stay with the field that had them when the pass began.
            if (GUIUtility.keyboardControl == _keys && (GUI.GetNameOfFocusedControl() == name) != (name == _keysName))
            {
                // If this field owned focus at the start of the pass, its name takes focus again.
                // Otherwise focus and the snapshot are cleared, so a renumbered id does not carry
                // the caret to the wrong field.
                if (name == _keysName) GUI.FocusControl(name); else GUIUtility.keyboardControl = _keys = 0;
            }
            // A focused field marks the pass as editing text and draws an underline along its
            // bottom edge.
            if (GUI.GetNameOfFocusedControl() == name)
            { IsEditingText = true; Fill(new Box(rect.X, rect.Bottom - 1f, rect.W, 1f), "#CACACA", .80f); }
            return result;
        }
        /// <summary>
        /// Only a slider with keyboard set can take keyboard focus. The mouse sets the value on
        /// press and on drag, and the release ends the grab.
        /// </summary>
        internal float Slider(Box rect, string name, float value, bool keyboard = false)
        {
            BlockWindowDrag(rect);
            int control = GUIUtility.GetControlID(name.GetHashCode(), keyboard ? FocusType.Keyboard : FocusType.Passive, Local(rect));
            Event e = Event.current;
            if (GUI.enabled && e.type == EventType.MouseDown && e.button == 0 && Hover(rect))
            { GUIUtility.hotControl = control; GUIUtility.keyboardControl = control; _captured = control; e.Use(); value = RuneGeometry.SliderValue(e.mousePosition.x + _origin.x, rect.X, rect.W); }
            else if (GUIUtility.hotControl == control)
            {
                // While the GUI is disabled, drag events are still consumed but the value stays
                // unchanged.
                if (e.type == EventType.MouseDrag) { if (GUI.enabled) value = RuneGeometry.SliderValue(e.mousePosition.x + _origin.x, rect.X, rect.W); e.Use(); }
                else if (e.type == EventType.MouseUp) { GUIUtility.hotControl = 0; _captured = 0; e.Use(); }
            }
            if (keyboard && GUI.enabled && GUIUtility.keyboardControl == control && e.type == EventType.KeyDown)
            {
                bool used = true;
                switch (e.keyCode)
                {
                    // Each arrow press moves by 0.0125, which is 80 steps across the 0–1 range.
                    // The result is clamped after every key.
                    case KeyCode.LeftArrow: case KeyCode.DownArrow: value -= .0125f; break;
                    case KeyCode.RightArrow: case KeyCode.UpArrow: value += .0125f; break;
                    case KeyCode.Home: value = 0f; break;
                    case KeyCode.End: value = 1f; break;
                    default: used = false; break;
                }
                if (used) { value = RuneGeometry.Clamp(value, 0f, 1f); e.Use(); }
            }
            // Focus outline, drawn only for keyboard-enabled sliders.
            if (keyboard && GUI.enabled && GUIUtility.keyboardControl == control) Stroke(rect.Inset(1f), "#AAAAAA", 5f, 0.65f);
            return value;
        }
        /// <summary>
        /// The value is the scroll offset in pixels. For a 200 px viewport and 500 px of content,
        /// max = 300. Each wheel unit scrolls 32 px, and the wheel is ignored while any control
        /// holds the pointer.
        /// </summary>
        internal float Scroll(Box viewport, float value, float contentHeight, string id)
        {
            float max = Math.Max(0f, contentHeight - viewport.H);
            value = RuneGeometry.Clamp(value, 0f, max);
            if (GUI.enabled && GUIUtility.hotControl == 0 && Hover(viewport) && Event.current.type == EventType.ScrollWheel)
            { value = RuneGeometry.Clamp(value + Event.current.delta.y * 32f, 0f, max); Event.current.Use(); }
            if (max > 0f)
            {
                // The hit area is wider than the painted track and reaches into the
                // content gutter; the extra strip carries no paint.
                Box track = new Box(viewport.Right + 5f, viewport.Y, 8f, viewport.H);
                BlockWindowDrag(new Box(track.X - 4f, track.Y, 16f, track.H));
                // Thumb height is proportional but never under 32 px. With 200 and 500 it is
                // 200·200/500 = 80, which leaves 120 px of travel.
                float thumb = Math.Max(32f, viewport.H * viewport.H / contentHeight), travel = viewport.H - thumb;
                Round(track, "#191919", 4f);
                int control = GUIUtility.GetControlID(id.GetHashCode(), FocusType.Passive, Local(track));
                Event e = Event.current;
                // Pressing centres the thumb on the pointer. A press 100 px below the track top
                // gives (100−40)/120 = 0.5, so the offset is 150.
                if (GUI.enabled && e.type == EventType.MouseDown && e.button == 0 && Hover(new Box(track.X - 4f, track.Y, 16f, track.H))) { GUIUtility.hotControl = control; _captured = control; value = RuneGeometry.Clamp((e.mousePosition.y + _origin.y - track.Y - thumb / 2f) / travel, 0f, 1f) * max; e.Use(); }
                else if (GUIUtility.hotControl == control)
                {
                    if (e.type == EventType.MouseDrag) { if (GUI.enabled) value = RuneGeometry.Clamp((e.mousePosition.y + _origin.y - track.Y - thumb / 2f) / travel, 0f, 1f) * max; e.Use(); }
                    else if (e.type == EventType.MouseUp) { GUIUtility.hotControl = 0; _captured = 0; e.Use(); }
                }
                // The thumb sits at travel·value/max: offset 150 of 300 puts it 60 px down.
                Round(new Box(track.X + 2f, track.Y + travel * value / max, 4f, thumb), "#707070", 2f);
            }
            return value;
        }
        /// <summary>
        /// Drops cached styles and destroys the line textures. The static color cache is kept.
        /// </summary>
        internal void Clear() {
            _text.Clear();
            foreach (var entry in _lines.Values) if (entry.Texture) UnityEngine.Object.Destroy(entry.Texture);
            _lines.Clear();
        }
    }
    internal static class RuneValueParser
    {
        /// <summary>
        /// True for the eleven numeric type codes. Char and bool are not numbers here.
        /// </summary>
        internal static bool IsNumber(Type type)
        {
            TypeCode code = Type.GetTypeCode(type);
            return code == TypeCode.SByte || code == TypeCode.Byte || code == TypeCode.Int16 ||
                code == TypeCode.UInt16 || code == TypeCode.Int32 || code == TypeCode.UInt32 ||
                code == TypeCode.Int64 || code == TypeCode.UInt64 || code == TypeCode.Single ||
                code == TypeCode.Double || code == TypeCode.Decimal;
        }
        /// <summary>
        /// Returns false on failure, leaving value null. A string target accepts null as empty. A
        /// char target needs exactly one character.
        /// </summary>
        internal static bool TryParse(string text, Type type, out object value)
        {
            value = null;
            if (type == typeof(string)) { value = text ?? ""; return true; }
            if (type == typeof(char)) { if (text?.Length != 1) return false; value = text[0]; return true; }
            if (string.IsNullOrWhiteSpace(text) || !IsNumber(type)) return false;
            string candidate = text.Trim();
            // A decimal comma is accepted only when there is no dot and at most one comma: "1,5"
            // becomes "1.5". "1,234,5" is left as is and then fails to parse.
            if ((type == typeof(float) || type == typeof(double) || type == typeof(decimal)) &&
                candidate.IndexOf('.') < 0 && candidate.IndexOf(',') == candidate.LastIndexOf(','))
                candidate = candidate.Replace(',', '.');
            try
            {
                // NaN and infinity are rejected, so out-of-range float and double input fails
                // rather than being stored.
                if (type == typeof(float)) { if (!float.TryParse(candidate, NumberStyles.Float, CultureInfo.InvariantCulture, out float f) || float.IsNaN(f) || float.IsInfinity(f)) return false; value = f; }
                else if (type == typeof(double)) { if (!double.TryParse(candidate, NumberStyles.Float, CultureInfo.InvariantCulture, out double d) || double.IsNaN(d) || double.IsInfinity(d)) return false; value = d; }
                else if (type == typeof(decimal)) { if (!decimal.TryParse(candidate, NumberStyles.Float, CultureInfo.InvariantCulture, out decimal d)) return false; value = d; }
                else
                {
                    // Integer types parse through decimal, allowing only a leading sign, so "1.5"
                    // and "1e3" fail. Out-of-range values such as "300" for byte fail through the
                    // caught OverflowException.
                    if (!decimal.TryParse(candidate, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out decimal integral)) return false;
                    value = Convert.ChangeType(integral, type, CultureInfo.InvariantCulture);
                }
                return true;
            }
            catch (OverflowException) { return false; }
            catch (FormatException) { return false; }
        }
    }
    internal static class RuneWorkspaceStore
    {
        /// <summary>
        /// Without type-name handling, JSON cannot choose which types to create. Nesting is limited
        /// to 24 levels.
        /// </summary>
        private static readonly JsonSerializerSettings Options = new JsonSerializerSettings
        { TypeNameHandling = TypeNameHandling.None, MaxDepth = 24, Formatting = Formatting.Indented };
        /// <summary>
        /// Tries the main file, then its .bak, and returns the first that loads. If both fail, it
        /// returns a fresh state with the last error as the warning. Exceptions not in the filter
        /// propagate.
        /// </summary>
        internal static RuneBrowserState Load(string path, out string warning)
        {
            warning = null;
            foreach (string candidate in new[] { path, path + ".bak" })
                if (File.Exists(candidate))
                {
                    try
                    {
                        var info = new FileInfo(candidate);
                        // The size is checked before reading, so an oversized file is never loaded
                        // into memory.
                        if (info.Length > RuneProfileStore.MaxBytes)
                            throw new InvalidDataException("Workspace exceeds 16 MB");
                        var state = JsonConvert.DeserializeObject<RuneBrowserState>(File.ReadAllText(candidate), Options);
                        if (state == null) throw new InvalidDataException("Empty workspace");
                        // Normalize runs before the state is returned, on either source file.
                        state.Normalize();
                        if (candidate != path) warning = "Recovered workspace from backup.";
                        return state;
                    }
                    catch (Exception ex) when (ex is IOException || ex is InvalidDataException || ex is UnauthorizedAccessException || ex is JsonException || ex is InvalidOperationException)
                    { warning = "Could not read workspace: " + ex.Message; }
                }
            return new RuneBrowserState();
        }
        /// <summary>
        /// The size limit is checked before anything is written, so an oversized state leaves the
        /// files on disk untouched.
        /// </summary>
        internal static void Save(string path, RuneBrowserState state)
        {
            string serialized = JsonConvert.SerializeObject(state, Options);
            if (System.Text.Encoding.UTF8.GetByteCount(serialized) > RuneProfileStore.MaxBytes)
                throw new InvalidDataException("Workspace exceeds 16 MB; existing saved state was retained.");
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            // Fresh temp name per save: a fixed "path.tmp" is squattable by a
            // cross-user precreated symlink that File.WriteAllText would follow.
            string tmp = path + "." + Guid.NewGuid().ToString("N") + ".tmp";
            try
            {
                // Written as UTF-8 without a byte-order mark.
                File.WriteAllText(tmp, serialized, new System.Text.UTF8Encoding(false));
                // Replace keeps the previous file as .bak, which Load falls back to. A first save
                // simply moves the temp file into place.
                if (File.Exists(path)) File.Replace(tmp, path, path + ".bak");
                else File.Move(tmp, path);
            }
            finally { if (File.Exists(tmp)) File.Delete(tmp); }
        }
    }
}
