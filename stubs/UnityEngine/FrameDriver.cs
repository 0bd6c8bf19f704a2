// The Unity stand-in's own addition: the frame driver that a host calls in place of the engine's player loop.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>A text drawn in the last Repaint, with its rectangle in screen pixels.</summary>
    public struct DrawnText
    {
        public Rect Rect;
        public string Text;
    }

    /// <summary>
    /// Queues input, then runs frames as the engine does: each behaviour's Start once and Update,
    /// then OnGUI once per event (a Layout pass before each input event and before the Repaint).
    /// </summary>
    public static class FrameDriver
    {
        private static readonly List<MonoBehaviour> Behaviours = new List<MonoBehaviour>();
        private static readonly HashSet<MonoBehaviour> Started = new HashSet<MonoBehaviour>();
        private static readonly List<Event> Queue = new List<Event>();
        private static List<DrawnText> _drawing = new List<DrawnText>();
        private static Vector2 _pointer;
        public static List<DrawnText> Texts { get; private set; } = new List<DrawnText>();
        public static readonly List<string> OpenedUrls = new List<string>();

        internal static void Add(MonoBehaviour behaviour)
        {
            Behaviours.Add(behaviour);
            Call(behaviour, "Awake");
            Call(behaviour, "OnEnable");
        }
        internal static void Remove(MonoBehaviour behaviour)
        {
            if (!Behaviours.Remove(behaviour)) return;
            Call(behaviour, "OnDisable");
            Call(behaviour, "OnDestroy");
        }

        private static EventModifiers Modifiers()
        {
            var held = Input.Held;
            return (held.Contains(KeyCode.LeftShift) || held.Contains(KeyCode.RightShift) ? EventModifiers.Shift : 0)
                | (held.Contains(KeyCode.LeftControl) || held.Contains(KeyCode.RightControl) ? EventModifiers.Control : 0)
                | (held.Contains(KeyCode.LeftAlt) || held.Contains(KeyCode.RightAlt) ? EventModifiers.Alt : 0)
                | (held.Contains(KeyCode.LeftCommand) || held.Contains(KeyCode.RightCommand) ? EventModifiers.Command : 0);
        }
        private static Event Enqueue(EventType type)
        {
            var e = new Event(type, _pointer) { modifiers = Modifiers() };
            Queue.Add(e);
            return e;
        }
        private static void Hold(KeyCode key, bool down)
        {
            if (down) { Input.Held.Add(key); Input.Down.Add(key); }
            else { Input.Held.Remove(key); Input.Up.Add(key); }
        }

        public static void KeyDown(KeyCode key, char character = '\0')
        {
            Hold(key, true);
            var e = Enqueue(EventType.KeyDown); e.keyCode = key; e.character = character;
        }
        public static void KeyUp(KeyCode key) { Hold(key, false); Enqueue(EventType.KeyUp).keyCode = key; }
        /// <summary>A typed character arrives as a KeyDown with no key code.</summary>
        public static void Type(char character) => Enqueue(EventType.KeyDown).character = character;
        public static void MouseDown(float x, float y, int button)
        {
            _pointer = new Vector2(x, y);
            Hold(KeyCode.Mouse0 + button, true);
            var e = Enqueue(EventType.MouseDown); e.button = button; e.clickCount = 1;
        }
        /// <summary>A MouseDrag while a button is held, else a MouseMove.</summary>
        public static void MouseMove(float x, float y)
        {
            var delta = new Vector2(x, y) - _pointer;
            _pointer = new Vector2(x, y);
            int held = Enumerable.Range(0, 7).Where(b => Input.Held.Contains(KeyCode.Mouse0 + b)).DefaultIfEmpty(-1).First();
            var e = Enqueue(held >= 0 ? EventType.MouseDrag : EventType.MouseMove); e.delta = delta; e.button = Math.Max(0, held);
        }
        public static void MouseUp(float x, float y, int button)
        {
            _pointer = new Vector2(x, y);
            Hold(KeyCode.Mouse0 + button, false);
            var e = Enqueue(EventType.MouseUp); e.button = button; e.clickCount = 1;
        }
        public static void Wheel(float x, float y, float dx, float dy)
        {
            _pointer = new Vector2(x, y);
            Enqueue(EventType.ScrollWheel).delta = new Vector2(dx, dy);
        }

        /// <summary>Runs one frame over the queued input.</summary>
        public static void Frame(float seconds = 1f / 60f)
        {
            Time.frameCount++; Time.deltaTime = seconds; Time.time += seconds;
            foreach (var b in Behaviours.ToArray())
            {
                if (!b) continue;
                if (Started.Add(b)) Call(b, "Start");
                Call(b, "Update");
            }
            var events = Queue.ToList();
            Queue.Clear();
            events.Add(new Event(EventType.Repaint, _pointer) { modifiers = Modifiers() });
            foreach (var e in events)
            {
                if (e.type == EventType.Repaint) _drawing = new List<DrawnText>();
                foreach (var b in Behaviours.ToArray())
                {
                    if (!b) continue;
                    OnGUI(b, new Event(e, EventType.Layout));
                    OnGUI(b, e);
                }
                // A press that no control took removes keyboard focus.
                if (e.type == EventType.MouseDown) GUIUtility.keyboardControl = 0;
                if (e.rawType == EventType.Repaint) Texts = _drawing;
            }
            Event.current = null;
            Input.Down.Clear(); Input.Up.Clear();
        }

        private static void OnGUI(MonoBehaviour b, Event e)
        {
            GUI.BeginPass();
            Event.current = e;
            Call(b, "OnGUI");
        }

        internal static void Draw(Rect position, string text)
        {
            if (Event.current == null || Event.current.type != EventType.Repaint || string.IsNullOrEmpty(text)) return;
            if (GUI.ToScreen(position, out Rect screen)) _drawing.Add(new DrawnText { Rect = screen, Text = text });
        }

        /// <summary>Destroys every behaviour and clears input, focus, time and records, for a fresh start.</summary>
        public static void Reset()
        {
            foreach (var b in Behaviours.ToArray()) Object.Destroy(b.gameObject ? (Object)b.gameObject : b);
            Behaviours.Clear(); Started.Clear(); Queue.Clear(); OpenedUrls.Clear();
            Input.Held.Clear(); Input.Down.Clear(); Input.Up.Clear();
            GUIUtility.hotControl = GUIUtility.keyboardControl = 0; GUIUtility.Named.Clear(); GUIUtility.PendingFocus = null;
            Texts = new List<DrawnText>(); Time.frameCount = 0; Time.time = 0; _pointer = Vector2.zero;
        }

        private static void Call(MonoBehaviour b, string name)
        {
            MethodInfo method = null;
            for (var t = b.GetType(); method == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                method = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, System.Type.EmptyTypes, null);
            try { method?.Invoke(b, null); }
            catch (TargetInvocationException ex) { Debug.LogException(ex.InnerException); }
        }
    }
}
