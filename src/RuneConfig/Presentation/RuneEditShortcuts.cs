/*
 * Turns a key chord into an undo or redo action, and recognises control names that take text
 * input.
 */
using System;

namespace RuneConfig.Presentation
{
    public static class RuneEditShortcuts
    {
        /// <summary>
        /// Any of these returns None: a blocking flag, text editing, pointer capture, Alt held, or
        /// neither Ctrl nor Command held. Z gives Undo, Shift+Z gives Redo, Y without Shift gives
        /// Redo, and Shift+Y gives nothing.
        /// </summary>
        public static RuneEditAction Resolve(char key, bool control, bool command, bool shift, bool alt, bool blocked, bool editingText, bool pointerCaptured)
        {
            if (blocked || editingText || pointerCaptured || alt || (!control && !command)) return RuneEditAction.None;
            if (key == 'z' || key == 'Z') return shift ? RuneEditAction.Redo : RuneEditAction.Undo;
            if ((key == 'y' || key == 'Y') && !shift) return RuneEditAction.Redo;
            return RuneEditAction.None;
        }
        /// <summary>
        /// Matches a fixed set of exact names plus four ordinal prefixes; null or empty names are
        /// never text controls.
        /// </summary>
        public static bool IsTextControl(string name){return !string.IsNullOrEmpty(name)&&(name=="profile-name"||name=="searchBox"||name=="rune-console-input"||name=="tab-mod-search"||name.StartsWith("RuneDraft:",StringComparison.Ordinal)||name.StartsWith("RuneValue:",StringComparison.Ordinal)||name.StartsWith("RuneVector:",StringComparison.Ordinal)||name.StartsWith("RuneHex:",StringComparison.Ordinal));}
    }
}
