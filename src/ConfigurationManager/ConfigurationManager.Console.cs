/*
 * Embeds the game's console in the configuration window. A toggle button or Ctrl/Cmd+` opens it,
 * the draft line gets command hints and Tab completion, Up/Down walk the stored history, and Enter
 * runs the line through the game's Terminal. DrawConsole runs on every GUI event and handles keys
 * before the input field is drawn, so Tab, the arrows and Enter reach ConsoleKey instead of the
 * field. RunConsoleLine wraps the command in a RuneConsoleCommandScope; while that scope is
 * active, a Harmony postfix on Terminal.AddString forwards each written string through
 * CaptureConsoleLine into _consoleOutput. Draft, history and open state live on _workspace, and
 * every change to them sets _workspaceDirty.
 */
using System.Collections.Generic;
using System.Linq;
using HarmonyLib;
using RuneConfig;
using RuneConfig.Presentation;
using UnityEngine;

namespace ConfigurationManager
{
    /// <summary>The game's console in the window: hints, completion, history and the lines its commands write.</summary>
    public partial class ConfigurationManager
    {
        /// <summary>
        /// Control name shared by GUI.FocusControl, the focused-control check and the field itself;
        /// all three must match for keys to reach ConsoleKey.
        /// </summary>
        private const string ConsoleField = "rune-console-input";
        /// <summary>
        /// Height of one output line; the scroll extent and every row position are multiples of it.
        /// </summary>
        private const float ConsoleLineHeight = 22f;
        /// <summary>
        /// Output in arrival order, echoed "&gt; " command lines included; nothing here ever
        /// removes lines.
        /// </summary>
        private readonly List<string> _consoleOutput = new List<string>();
        /// <summary>
        /// History walk state; reset whenever the draft changes by typing, completion or running,
        /// so the next Up/Down starts a fresh walk.
        /// </summary>
        private readonly RuneSpotNavigation _consoleWalk = new RuneSpotNavigation();
        /// <summary>
        /// Scroll offset of the output in design pixels; each run sets it to float.MaxValue to ask
        /// for the end of the output.
        /// </summary>
        private float _consoleScroll;

        /// <summary>The console button and Ctrl/Cmd+`; while open, the console over the content area.</summary>
        private void DrawConsole(RuneLayout layout)
        {
            Event e = Event.current;
            RunePaint.Navigation(_canvas, layout.ConsoleButton, layout.Collapsed ? null : RuneText("Консоль", "Console"), "console", _workspace.ConsoleOpen);
            bool toggle = _canvas.Button(layout.ConsoleButton, "rune-console", RuneText("Консоль · Ctrl+`", "Console · Ctrl+`"));
            // The shortcut is ignored while GUI.enabled is false; Control or Command alone is
            // enough, and other modifiers are not checked.
            if (GUI.enabled && e.type == EventType.KeyDown && e.keyCode == KeyCode.BackQuote && (e.modifiers & (EventModifiers.Control | EventModifiers.Command)) != 0)
            {
                toggle = true;
                // Consumed so the backquote is not also typed into the field.
                e.Use();
            }
            if (toggle)
            {
                _workspace.ConsoleOpen = !_workspace.ConsoleOpen;
                // Focus moves to the field on opening so typing starts at once.
                if (_workspace.ConsoleOpen) GUI.FocusControl(ConsoleField);
                _workspaceDirty = true;
            }
            // When closed, nothing else is drawn and no keys are taken.
            if (!_workspace.ConsoleOpen) return;

            RunePaint.ConsoleShell(_canvas, _language.Value, layout);
            // Computed before key handling because Tab completes from the first hint.
            List<RuneCommandHint> hints = ConsoleHints(_workspace.ConsoleDraft);
            // Keys count only while the console field has focus; ConsoleKey returns false for
            // ordinary keys, so they reach the field.
            if (GUI.enabled && e.type == EventType.KeyDown && GUI.GetNameOfFocusedControl() == ConsoleField && ConsoleKey(e, hints))
            {
                e.Use();
                _workspaceDirty = true;
                // Recomputed because Tab, a history step or Enter changed the draft, so the rows
                // below match the new text in this same event.
                hints = ConsoleHints(_workspace.ConsoleDraft);
            }
            for (int i = 0; i < hints.Count; i++)
            {
                // Hint rows stack 30 px apart from y = 627: the third hint (i = 2) sits at 687.
                var row = new Box(layout.ConsoleInput.X, 627 + i * 30, layout.ConsoleInput.W, 28);
                // The first hint is highlighted because it is the one Tab takes.
                if (i == 0) _canvas.Round(row, RunePaint.Selected, 6);
                _canvas.Text(hints[i].Command, new Box(row.X + 12, row.Y + 3, 220, 24), 15, RunePaint.TextColor);
                _canvas.Text(hints[i].Description, new Box(row.X + 244, row.Y + 4, row.W - 256, 24), 14, RunePaint.Description);
            }

            // The output, scrolled; the newest line is last.
            Box body = layout.ConsoleBody;
            // The content height is lines × 22; for example, 50 lines give 1100 px to scroll
            // through.
            _consoleScroll = _canvas.Scroll(body, _consoleScroll, _consoleOutput.Count * ConsoleLineHeight, "rune-console-scroll");
            _canvas.PushClip(body);
            for (int i = (int)(_consoleScroll / ConsoleLineHeight); i < _consoleOutput.Count && i * ConsoleLineHeight - _consoleScroll < body.H; i++)
                _canvas.Text(RuneConsoleLogic.Plain(_consoleOutput[i]), new Box(body.X + 8, body.Y + i * ConsoleLineHeight - _consoleScroll, body.W - 16, ConsoleLineHeight), 14, RunePaint.TextColor);
            _canvas.PopClip();

            // Typing goes to the console unless another control holds the keys.
            if (GUIUtility.keyboardControl == 0) GUI.FocusControl(ConsoleField);
            Box input = layout.ConsoleInput;
            // The 26 px field is centred in the input box by an offset of (H − 23) / 2.
            string draft = _canvas.Field(new Box(input.X + 12, input.Y + (input.H - 23) / 2, input.W - 24, 26), ConsoleField, _workspace.ConsoleDraft);
            // Only a typed change resets the walk here; key-handled changes reset it or move it
            // themselves.
            if (draft != _workspace.ConsoleDraft)
            {
                _workspace.ConsoleDraft = draft;
                _consoleWalk.Reset();
                _workspaceDirty = true;
            }
        }

        /// <summary>Tab, Up/Down and Enter in the console's field; false for any other key.</summary>
        private bool ConsoleKey(Event e, List<RuneCommandHint> hints)
        {
            switch (e.keyCode)
            {
                case KeyCode.Tab:
                    // Tab takes the first hint's completion, which ends in a space, so argument
                    // hints follow; with no hints the key is still consumed.
                    if (hints.Count > 0) _workspace.ConsoleDraft = hints[0].Completion;
                    _consoleWalk.Reset();
                    return true;
                case KeyCode.UpArrow:
                case KeyCode.DownArrow:
                    // Up steps −1 and Down +1 through the history; the current draft is passed to
                    // the walk as well.
                    _workspace.ConsoleDraft = _consoleWalk.Move(e.keyCode == KeyCode.UpArrow ? -1 : 1, 0, _workspace.ConsoleHistory, _workspace.ConsoleDraft);
                    return true;
                case KeyCode.Return:
                case KeyCode.KeypadEnter:
                    RunConsoleLine(_workspace.ConsoleDraft);
                    // Ctrl/Cmd+Enter runs the line and then closes the whole window.
                    if ((e.modifiers & (EventModifiers.Control | EventModifiers.Command)) != 0) DisplayingWindow = false;
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>Commands matching the first word; after a command's name and a space, its argument options.</summary>
        private static List<RuneCommandHint> ConsoleHints(string draft)
        {
            // At most five hints are shown.
            const int limit = 5;
            int space = draft.IndexOf(' ');
            // With no space yet, the draft is a command name and is matched against every
            // registered command; the completion appends a space.
            if (space < 0)
                return RuneConsoleLogic.Match(Terminal.commands.Values.Select(c => new RuneCommandHint { Command = c.Command, Description = c.Description, Completion = c.Command + " " }), draft, limit);
            string name = draft.Substring(0, space), argument = draft.Substring(space + 1);
            // No argument hints once a second space appears, for an unknown command, or for one
            // without tab options; only the name is lower-cased before the lookup, so "Help x"
            // looks up "help".
            if (argument.IndexOf(' ') >= 0 || !Terminal.commands.TryGetValue(name.ToLower(), out var command) || command.GetTabOptions() == null) return new List<RuneCommandHint>();
            // The completion keeps the name as typed, then adds the option and a space, e.g. "name
            // opt ".
            return RuneConsoleLogic.Match(command.GetTabOptions().Select(option => new RuneCommandHint { Command = option, Description = "", Completion = name + " " + option + " " }), argument, limit);
        }

        /// <summary>Runs the line in the game's console; the lines its command writes are collected meanwhile.</summary>
        private void RunConsoleLine(string line)
        {
            // Trimmed so a blank line does nothing and the history keeps no padding.
            line = line.Trim();
            if (line.Length == 0) return;
            // Echoed before the run so the command's own lines follow it.
            _consoleOutput.Add("> " + line);
            // Lines are captured only inside this scope; strings the console writes at other times
            // stay out of the window.
            if (Console.instance != null) RuneConsoleCommandScope.Run(() => Console.instance.TryRunCommand(line));
            else _consoleOutput.Add(RuneText("Консоль игры ещё не создана.", "The game's console is not ready yet."));
            // Recorded in the history even when the game's console did not exist yet.
            RuneConsoleLogic.AddHistory(_workspace.ConsoleHistory, line);
            _workspace.ConsoleDraft = "";
            _consoleWalk.Reset();
            // Asks for the end of the output so the echo and the new lines come into view.
            _consoleScroll = float.MaxValue;
        }

        /// <summary>Esc's step for the console: closes it if open.</summary>
        private bool CloseConsole()
        {
            // Returns false when already closed, so Esc can go on to its next step.
            if (!_workspace.ConsoleOpen) return false;
            _workspace.ConsoleOpen = false;
            _workspaceDirty = true;
            return true;
        }

        /// <summary>
        /// Called by the Harmony postfix. A multi-line string becomes several output lines, null
        /// becomes one empty line, and nothing is kept without a live instance.
        /// </summary>
        internal static void CaptureConsoleLine(string text)
        {
            if (_instance != null) _instance._consoleOutput.AddRange((text ?? "").Split('\n'));
        }
    }

    /// <summary>Collects the lines the game's console writes while a command run from the window is active.</summary>
    [HarmonyPatch(typeof(Terminal), nameof(Terminal.AddString), typeof(string))]
    internal static class ConsoleOutputCapture
    {
        // The line is taken by position, whatever the game names the parameter.
        private static void Postfix(string __0)
        {
            // Strings written outside a window-run command are ignored.
            if (RuneConsoleCommandScope.IsActive) ConfigurationManager.CaptureConsoleLine(__0);
        }
    }
}
