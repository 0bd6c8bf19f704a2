using UnityEngine;

namespace ConfigurationManager.Utilities
{
    /// <summary>
    /// Collects the tip of the hovered control during a pass and draws it last, beside the pointer.
    /// </summary>
    internal static class GUITooltips
    {
        private static string _tip;

        /// <summary>The rectangle is in the current GUI space; only a hovered one registers.</summary>
        internal static void RegisterRect(Rect rect, string tooltip)
        {
            if (!string.IsNullOrEmpty(tooltip) && rect.Contains(Event.current.mousePosition)) _tip = tooltip;
        }

        /// <summary>Forgets the tip registered so far in this pass, for a panel drawn over its control.</summary>
        internal static void Clear() => _tip = null;

        /// <summary>Call at the end of the pass, in the window's space; the tip is kept inside the window.</summary>
        internal static void DrawTooltip(float width, float height)
        {
            if (_tip != null && Event.current.type == EventType.Repaint)
            {
                var mouse = Event.current.mousePosition;
                var box = new Rect(Mathf.Min(mouse.x + 16, width - 320), Mathf.Min(mouse.y + 22, height - 48), 320, 48);
                GUI.Label(box, _tip, RuneTheme.Tooltip);
            }
            _tip = null;
        }
    }
}
