/*
 * Draws the help guide over the window: a topic list, a framed page and a scrolled content view.
 * Keys move the page before it is drawn, and the position is clamped to how far the current
 * topic's content reaches past the viewport. Picking a topic starts it at the top. CloseHelp
 * reports whether it closed anything, so an Esc handler can try it in turn.
 */
using System;
using ConfigurationManager.Utilities;
using RuneConfig.Presentation;
using UnityEngine;

namespace ConfigurationManager
{
    /// <summary>The help guide, opened by the header's Help button over the window.</summary>
    public partial class ConfigurationManager
    {
        /// <summary>Design pixels that Up and Down scroll the guide, as one wheel step does.</summary>
        private const float HelpLine = 32f;

        private bool _helpOpen;
        /// <summary>
        /// Index into RuneHelpGuide.Topics; changing it resets the scroll to 0.
        /// </summary>
        private int _helpTopic;
        /// <summary>
        /// Scroll offset in design pixels, kept between 0 and the topic's max.
        /// </summary>
        private float _helpScroll;

        private bool CloseHelp()
        {
            if (!_helpOpen) return false;
            _helpOpen = false;
            return true;
        }

        private void DrawHelp()
        {
            // Tips of the disabled window under the guide are not shown; presses on it drag nothing.
            GUITooltips.Clear();
            // Presses on the guide do not drag the window.
            _canvas.BlockWindowDrag(RuneHelpGuide.Window);
            RuneHelpTopic[] topics = RuneHelpGuide.Topics(Russian);
            // max is how far the page can scroll: content 1000 in a 600 px viewport gives 400, and
            // content shorter than the viewport gives 0.
            float height = topics[_helpTopic].ContentHeight, page = RuneHelpGuide.Viewport.H, max = Math.Max(0f, height - page);
            Event e = Event.current;
            if (e.type == EventType.KeyDown)
            {
                float scroll = _helpScroll;
                switch (e.keyCode)
                {
                    case KeyCode.UpArrow: scroll -= HelpLine; break;
                    case KeyCode.DownArrow: scroll += HelpLine; break;
                    case KeyCode.PageUp: scroll -= page; break;
                    case KeyCode.PageDown: scroll += page; break;
                    case KeyCode.Home: scroll = 0f; break;
                    case KeyCode.End: scroll = max; break;
                    // NaN marks any other key, which is left unused.
                    default: scroll = float.NaN; break;
                }
                if (!float.IsNaN(scroll)) { _helpScroll = RuneGeometry.Clamp(scroll, 0f, max); e.Use(); }
            }
            RuneHelpGuide.Frame(_canvas, Russian, _helpTopic);
            // Scrolling is applied before the content is drawn so the page uses this frame's
            // offset.
            _helpScroll = _canvas.Scroll(RuneHelpGuide.Viewport, _helpScroll, height, "rune-help-scroll");
            RuneHelpGuide.Content(_canvas, Russian, _helpTopic, _helpScroll);
            for (int i = 0; i < topics.Length; i++)
                if (_canvas.Button(RuneHelpGuide.TopicButton(i), "rune-help-topic-" + i)) { _helpTopic = i; _helpScroll = 0f; }
            // Closing keeps the topic and scroll position for the next time the guide opens.
            if (_canvas.Button(RuneHelpGuide.Close, "rune-help-close", RuneText("Закрыть справку · Esc", "Close the guide · Esc"))) _helpOpen = false;
            if (_canvas.Button(RuneHelpGuide.Done, "rune-help-done")) _helpOpen = false;
        }
    }
}
