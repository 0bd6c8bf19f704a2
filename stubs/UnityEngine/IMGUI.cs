// Stand-in for the Unity engine's immediate-mode GUI: GUI, GUIUtility, GUILayoutUtility, GUIStyle, GUISkin, GUIContent, Event.
// Controls take real input; drawing records only the texts of the Repaint pass (FrameDriver.Texts).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum EventType { MouseDown = 0, MouseUp = 1, MouseMove = 2, MouseDrag = 3, KeyDown = 4, KeyUp = 5, ScrollWheel = 6, Repaint = 7, Layout = 8, Ignore = 11, Used = 12 }
    [Flags] public enum EventModifiers { None = 0, Shift = 1, Control = 2, Alt = 4, Command = 8 }
    public enum FocusType { Keyboard = 1, Passive = 2 }
    public enum ScaleMode { StretchToFill, ScaleAndCrop, ScaleToFit }
    public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }
    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
    public enum TextClipping { Overflow, Clip }

    public sealed class Event
    {
        private Vector2 _screen;
        internal Event(EventType type, Vector2 screen) { this.type = rawType = type; _screen = screen; }
        internal Event(Event other, EventType type) : this(type, other._screen) { modifiers = other.modifiers; }
        public static Event current { get; set; }
        public EventType type { get; set; }
        /// <summary>The type the event arrived with, kept after Use.</summary>
        public EventType rawType { get; }
        public int button { get; set; }
        public int clickCount { get; set; }
        public Vector2 delta { get; set; }
        public KeyCode keyCode { get; set; }
        public char character { get; set; }
        public EventModifiers modifiers { get; set; }
        /// <summary>In the current GUI space: through the inverse of GUI.matrix, less the open groups' offset.</summary>
        public Vector2 mousePosition { get => GUI.ScreenToGUI(_screen); set => _screen = GUI.GUIToScreen(value); }
        public void Use() { if (type != EventType.Repaint && type != EventType.Layout) type = EventType.Used; }
    }

    public class GUIContent
    {
        public static readonly GUIContent none = new GUIContent("");
        public string text { get; set; }
        public string tooltip { get; set; }
        public GUIContent(string text) : this(text, "") { }
        public GUIContent(string text, string tooltip) { this.text = text; this.tooltip = tooltip; }
    }

    public class GUIStyleState
    {
        public Color textColor { get; set; }
        public Texture2D background { get; set; }
    }

    public class GUIStyle
    {
        public static readonly GUIStyle none = new GUIStyle();
        public GUIStyle() { }
        public GUIStyle(GUIStyle other)
        {
            name = other.name; font = other.font; fontSize = other.fontSize; fontStyle = other.fontStyle;
            alignment = other.alignment; clipping = other.clipping; richText = other.richText; wordWrap = other.wordWrap;
            padding = Copy(other.padding); margin = Copy(other.margin); border = Copy(other.border); overflow = Copy(other.overflow);
            normal = Copy(other.normal); hover = Copy(other.hover); active = Copy(other.active); focused = Copy(other.focused);
            onNormal = Copy(other.onNormal); onHover = Copy(other.onHover); onActive = Copy(other.onActive); onFocused = Copy(other.onFocused);
            fixedWidth = other.fixedWidth; fixedHeight = other.fixedHeight; stretchWidth = other.stretchWidth;
        }
        private static RectOffset Copy(RectOffset o) => new RectOffset(o.left, o.right, o.top, o.bottom);
        private static GUIStyleState Copy(GUIStyleState s) => new GUIStyleState { textColor = s.textColor, background = s.background };
        public string name { get; set; } = "";
        public Font font { get; set; }
        public int fontSize { get; set; }
        public FontStyle fontStyle { get; set; }
        public TextAnchor alignment { get; set; }
        public TextClipping clipping { get; set; }
        public bool richText { get; set; } = true;
        public bool wordWrap { get; set; }
        public RectOffset padding { get; set; } = new RectOffset();
        public RectOffset margin { get; set; } = new RectOffset();
        public RectOffset border { get; set; } = new RectOffset();
        public RectOffset overflow { get; set; } = new RectOffset();
        public GUIStyleState normal { get; set; } = new GUIStyleState();
        public GUIStyleState hover { get; set; } = new GUIStyleState();
        public GUIStyleState active { get; set; } = new GUIStyleState();
        public GUIStyleState focused { get; set; } = new GUIStyleState();
        public GUIStyleState onNormal { get; set; } = new GUIStyleState();
        public GUIStyleState onHover { get; set; } = new GUIStyleState();
        public GUIStyleState onActive { get; set; } = new GUIStyleState();
        public GUIStyleState onFocused { get; set; } = new GUIStyleState();
        public float fixedWidth { get; set; }
        public float fixedHeight { get; set; }
        public bool stretchWidth { get; set; }
    }

    public sealed class GUISettings
    {
        public Color cursorColor { get; set; } = Color.white;
        public Color selectionColor { get; set; } = new Color(0.24f, 0.49f, 0.91f, 0.5f);
    }

    public sealed class GUISkin : Object
    {
        public Font font { get; set; }
        public GUIStyle box { get; set; } = new GUIStyle { name = "box" };
        public GUIStyle label { get; set; } = new GUIStyle { name = "label", wordWrap = true };
        public GUIStyle button { get; set; } = new GUIStyle { name = "button", alignment = TextAnchor.MiddleCenter };
        public GUIStyle textField { get; set; } = new GUIStyle { name = "textfield" };
        public GUIStyle textArea { get; set; } = new GUIStyle { name = "textarea", wordWrap = true };
        public GUIStyle horizontalSlider { get; set; } = new GUIStyle { name = "horizontalslider" };
        public GUIStyle horizontalSliderThumb { get; set; } = new GUIStyle { name = "horizontalsliderthumb" };
        public GUIStyle horizontalScrollbar { get; set; } = new GUIStyle { name = "horizontalscrollbar" };
        public GUIStyle horizontalScrollbarThumb { get; set; } = new GUIStyle { name = "horizontalscrollbarthumb" };
        public GUIStyle horizontalScrollbarLeftButton { get; set; } = new GUIStyle();
        public GUIStyle horizontalScrollbarRightButton { get; set; } = new GUIStyle();
        public GUIStyle verticalScrollbar { get; set; } = new GUIStyle { name = "verticalscrollbar" };
        public GUIStyle verticalScrollbarThumb { get; set; } = new GUIStyle { name = "verticalscrollbarthumb" };
        public GUIStyle verticalScrollbarUpButton { get; set; } = new GUIStyle();
        public GUIStyle verticalScrollbarDownButton { get; set; } = new GUIStyle();
        public GUISettings settings { get; } = new GUISettings();
    }

    public sealed class GUILayoutOption { }

    public static class GUILayoutUtility
    {
        internal static float Cursor;
        /// <summary>Stacks rectangles top-down from the pass's origin, each its style's fixed or one-line height.</summary>
        public static Rect GetRect(GUIContent content, GUIStyle style, params GUILayoutOption[] options)
        {
            float height = style.fixedHeight > 0 ? style.fixedHeight : Math.Max(style.fontSize, 13) * 1.3f + style.padding.vertical;
            var rect = new Rect(style.margin.left, Cursor + style.margin.top, style.fixedWidth, height);
            Cursor = rect.yMax + style.margin.bottom;
            return rect;
        }
    }

    public static class GUIUtility
    {
        private static readonly Dictionary<int, int> Seen = new Dictionary<int, int>();
        internal static readonly Dictionary<string, int> Named = new Dictionary<string, int>();
        internal static string NextName, PendingFocus;
        public static int hotControl { get; set; }
        public static int keyboardControl { get; set; }
        internal static void BeginPass() { Seen.Clear(); NextName = null; }
        /// <summary>Numbers controls by hint and by their order among controls of that hint, so an id is stable between passes.</summary>
        public static int GetControlID(int hint, FocusType focus, Rect position)
        {
            Seen.TryGetValue(hint, out int n);
            Seen[hint] = n + 1;
            int id = (int)((uint)(hint * 31 + n * 7919) & 0x7fffffff) | 1;
            if (NextName != null)
            {
                // An id names one control: the one that holds it in this pass.
                foreach (string stale in Named.Where(n => n.Value == id).Select(n => n.Key).ToList()) Named.Remove(stale);
                Named[NextName] = id;
                NextName = null;
            }
            if (PendingFocus != null && Named.TryGetValue(PendingFocus, out int focusId) && focusId == id) { keyboardControl = id; PendingFocus = null; }
            return id;
        }
    }

    public static class GUI
    {
        private sealed class Group { public Vector2 Offset; public Rect Clip; }
        private static readonly Stack<Group> Groups = new Stack<Group>();
        private static GUISkin _skin, _default;
        private const int ButtonHint = 0x4255, ToggleHint = 0x5447, FieldHint = 0x5446;
        public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;
        public static Color color { get; set; } = Color.white;
        public static bool enabled { get; set; } = true;
        /// <summary>Set back to the default skin before every OnGUI call, as in the engine.</summary>
        public static GUISkin skin
        {
            get => _skin ? _skin : (_skin = DefaultSkin);
            set => _skin = value;
        }
        private static GUISkin DefaultSkin => _default ? _default : (_default = new GUISkin { name = "GameSkin", font = new Font("LegacyRuntime") });

        internal static void BeginPass()
        {
            matrix = Matrix4x4.identity; color = Color.white; enabled = true; _skin = null;
            Groups.Clear(); GUIUtility.BeginPass(); GUILayoutUtility.Cursor = 0;
        }
        private static Vector2 Offset => Groups.Count == 0 ? Vector2.zero : Groups.Peek().Offset;
        internal static Vector2 ScreenToGUI(Vector2 screen) => (Vector2)matrix.inverse.MultiplyPoint3x4(screen) - Offset;
        internal static Vector2 GUIToScreen(Vector2 gui) => matrix.MultiplyPoint3x4(gui + Offset);
        /// <summary>The screen rectangle of a GUI-space one; false when the open groups clip it away.</summary>
        internal static bool ToScreen(Rect rect, out Rect screen)
        {
            var local = new Rect(rect.x + Offset.x, rect.y + Offset.y, rect.width, rect.height);
            screen = default;
            if (Groups.Count > 0 && !Groups.Peek().Clip.Overlaps(local)) return false;
            Vector2 a = matrix.MultiplyPoint3x4(local.position), b = matrix.MultiplyPoint3x4(new Vector2(local.xMax, local.yMax));
            screen = new Rect(a.x, a.y, b.x - a.x, b.y - a.y);
            return true;
        }

        public static void BeginGroup(Rect position)
        {
            var clip = new Rect(position.x + Offset.x, position.y + Offset.y, position.width, position.height);
            if (Groups.Count > 0)
            {
                Rect outer = Groups.Peek().Clip;
                float x = Math.Max(clip.x, outer.x), y = Math.Max(clip.y, outer.y);
                clip = new Rect(x, y, Math.Max(0, Math.Min(clip.xMax, outer.xMax) - x), Math.Max(0, Math.Min(clip.yMax, outer.yMax) - y));
            }
            Groups.Push(new Group { Offset = Offset + position.position, Clip = clip });
        }
        public static void EndGroup() => Groups.Pop();

        public static void Label(Rect position, string text, GUIStyle style) => FrameDriver.Draw(position, text);
        public static void DrawTexture(Rect position, Texture image) { }
        public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode, bool alphaBlend) { }
        public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode, bool alphaBlend, float imageAspect, Color color, float borderWidth, float borderRadius) { }

        public static void SetNextControlName(string name) => GUIUtility.NextName = name;
        public static string GetNameOfFocusedControl() =>
            GUIUtility.keyboardControl == 0 ? "" : GUIUtility.Named.FirstOrDefault(n => n.Value == GUIUtility.keyboardControl).Key ?? "";
        /// <summary>Takes effect when the named control is next numbered; a null or empty name clears focus.</summary>
        public static void FocusControl(string name)
        {
            if (string.IsNullOrEmpty(name)) { GUIUtility.keyboardControl = 0; return; }
            if (GUIUtility.Named.TryGetValue(name, out int id)) GUIUtility.keyboardControl = id; else GUIUtility.PendingFocus = name;
        }

        /// <summary>A click focuses the field; typed characters are appended and Backspace removes the last.</summary>
        public static string TextField(Rect position, string text, GUIStyle style)
        {
            int id = GUIUtility.GetControlID(FieldHint, FocusType.Keyboard, position);
            Event e = Event.current;
            text = text ?? "";
            if (enabled && e.type == EventType.MouseDown && position.Contains(e.mousePosition))
            { GUIUtility.keyboardControl = id; GUIUtility.hotControl = id; e.Use(); }
            else if (e.type == EventType.MouseUp && GUIUtility.hotControl == id) { GUIUtility.hotControl = 0; e.Use(); }
            else if (enabled && e.type == EventType.KeyDown && GUIUtility.keyboardControl == id)
            {
                if (e.keyCode == KeyCode.Backspace) { if (text.Length > 0) text = text.Substring(0, text.Length - 1); e.Use(); }
                else if (e.character != '\0' && !char.IsControl(e.character)) { text += e.character; e.Use(); }
            }
            else if (e.type == EventType.Repaint) FrameDriver.Draw(position, text);
            return text;
        }

        public static bool Button(Rect position, GUIContent content, GUIStyle style) => Press(ButtonHint, position, content);
        public static bool Toggle(Rect position, bool value, GUIContent content, GUIStyle style) => Press(ToggleHint, position, content) ? !value : value;
        /// <summary>True on the release of a press that began inside and ends inside.</summary>
        private static bool Press(int hint, Rect position, GUIContent content)
        {
            int id = GUIUtility.GetControlID(hint, FocusType.Passive, position);
            Event e = Event.current;
            if (enabled && e.type == EventType.MouseDown && position.Contains(e.mousePosition)) { GUIUtility.hotControl = id; e.Use(); }
            else if (e.type == EventType.MouseUp && GUIUtility.hotControl == id)
            {
                GUIUtility.hotControl = 0; e.Use();
                if (position.Contains(e.mousePosition)) return true;
            }
            else if (e.type == EventType.Repaint) FrameDriver.Draw(position, content.text);
            return false;
        }
    }
}
