namespace RuneConfig.Presentation
{
    /// <summary>Describes the gesture that may close private Runic Easy Config
    /// UI. A game button may close the window only when no foreign control
    /// owns the pointer.</summary>
    public static class RuneOutsideClick
    {
        public static bool ShouldClose(float x, float y, int button, bool captured, Box main, Box? fileEditor, Box? settingEditor)
        {
            // Only buttons 0–2 count. A click inside the main window or inside either open editor
            // box never closes the window.
            return button >= 0 && button <= 2 && !captured && !main.Contains(x, y)
                && !(fileEditor.HasValue && fileEditor.Value.Contains(x, y))
                && !(settingEditor.HasValue && settingEditor.Value.Contains(x, y));
        }
    }

    /// <summary>Swallows the release of a button that opened a Rune overlay. It
    /// also waits until that button is actually observed as released,
    /// avoiding game actions for a still-held mouse press.</summary>
    public sealed class RuneCloseClickGuard
    {
        /// <summary>
        /// This holds the last frame that is still blocked after release, or -1 when nothing is
        /// blocked.
        /// </summary>
        private int _releaseThrough = -1;

        public int Button { get; private set; } = -1;
        /// <summary>
        /// Blocking lasts while the button is held and through the frame after its release, so the
        /// game does not see the release as a click.
        /// </summary>
        public bool Blocks(int frame) { return Button >= 0 || frame <= _releaseThrough; }
        /// <summary>
        /// The block covers the next frame even before Poll runs, in case the press is never
        /// observed as held.
        /// </summary>
        public void Begin(int button, int frame) { Button = button; _releaseThrough = frame + 1; }

        public void Poll(bool held, int frame)
        {
            // The guard is released only when a poll sees the button up. A held button keeps
            // blocking indefinitely.
            if (Button < 0 || held) return;
            Button = -1;
            _releaseThrough = frame + 1;
        }

        public void Clear() { Button = -1; _releaseThrough = -1; }
    }
}
