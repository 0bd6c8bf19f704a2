/*
 * Declares shared vocabulary types: outcome enums for profile and undo operations, a theme enum,
 * and a drawing interface with small enums for the presentation layer; no behavior is defined
 * here.
 */
namespace ConfigurationManager
{
    #region Service boundaries

    /// <summary>
    /// Ready is the zero value, so a default-initialized outcome reads as Ready.
    /// </summary>
    internal enum RuneProfileOutcome
    {
        Ready,
        Unchanged,
        Locked,
        Missing,
        Invalid,
        Conflict,
        Applied,
        PartialVerified,
        Failed,
    }

    internal enum RuneUndoResult
    {
        Applied,
        Locked,
        Conflict,
        Rejected,
        Empty,
    }

    #endregion

    #region Theme system

    public enum RuneThemeKind
    {
        ValheimNative,
        Forge,
        Saga,
        Mist,
        Grove,
    }
    #endregion
}

namespace RuneConfig.Presentation
{
    /// <summary>
    /// PushClip and PopClip are declared separately, and the interface itself does not enforce
    /// balanced calls.
    /// </summary>
    public interface IRuneCanvas
    {
        void Image(string asset, Box destination, Box? source = null, float opacity = 1f, float radius = 0f);
        void Fill(Box rect, string color, float opacity = 1f);
        void Round(Box rect, string color, float radius = 6f, float opacity = 1f);
        void Stroke(Box rect, string color, float radius = 7f, float opacity = 1f);
        void Line(float x1, float y1, float x2, float y2, string color, float width = 1.5f);
        void Text(string text, Box rect, int size, string color, string font = "body", string align = "left");
        void PushClip(Box rect);
        void PopClip();
    }

    /// <summary>
    /// None is the zero value, so a default RuneEditAction is None.
    /// </summary>
    public enum RuneEditAction { None, Undo, Redo }
    public enum RuneSpotKind { Command, Setting }
    public enum RuneSpotWriteResult { Applied, Locked, Conflict }
}
