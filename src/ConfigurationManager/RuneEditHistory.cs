/*
 * Keeps a bounded undo and redo history of setting value changes, a per-thread flag marking
 * console-command execution, and a helper that reads enum values as raw bits. Callers record each
 * write with Record and bracket user actions with BeginGesture so that writes in one gesture
 * merge. Undo and Redo take delegates that check, read and write a setting, and a change moves
 * between the two stacks only when the guard reports it applied.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ConfigurationManager
{
    internal static class RuneConsoleCommandScope
    {
        [ThreadStatic] private static bool _active;
        internal static bool IsActive => _active;
        internal static void Run(Action command)
        {
            // Saving the prior value and restoring it in finally keeps nested runs and thrown
            // commands from clearing an outer scope's flag.
            var prior = _active;
            _active = true;
            try { command(); } finally { _active = prior; }
        }
    }

    internal sealed class RuneEditHistory<T>
        where T : class
    {
        private sealed class Change
        {
            internal T Setting;
            internal object Before;
            internal object After;
            internal long Gesture;
        }
        private readonly int _capacity;
        private readonly Stack<Change> _undo = new Stack<Change>();
        private readonly Stack<Change> _redo = new Stack<Change>();
        private long _gesture;

        internal RuneEditHistory(int capacity = 100)
        {
            _capacity = Math.Max(1, capacity);
        }

        internal int UndoCount => _undo.Count;
        internal int RedoCount => _redo.Count;

        // One spinner click or text commit may make several writes; they share a gesture and undo together.
        internal void BeginGesture() { _gesture++; }

        internal void Clear() { _undo.Clear(); _redo.Clear(); BeginGesture(); }

        internal bool Record(T setting, object before, object after)
        {
            if (setting == null || Equals(before, after)) return false;
            // Only null, strings and value types are stored; any other reference type makes Record
            // return false.
            if (!Immutable(before) || !Immutable(after)) return false;
            // Merges into the top change when it comes from the same gesture and setting and ends
            // where this write starts; if the merged change returns to its starting value, it is
            // dropped entirely.
            if (_undo.Count > 0 && _undo.Peek().Gesture == _gesture &&
                ReferenceEquals(_undo.Peek().Setting, setting) &&
                Equals(_undo.Peek().After, before))
            {
                var merged = _undo.Peek();
                merged.After = after;
                if (Equals(merged.Before, after)) _undo.Pop();
            }
            else
            {
                if (_undo.Count >= _capacity)
                {
                    // Stack enumeration runs newest first, so with capacity 3 and a stack of C,B,A
                    // this keeps C,B, reverses it to B,C and pushes both back, dropping the oldest
                    // entry A.
                    var retained = _undo.Take(_capacity - 1).Reverse().ToArray();
                    _undo.Clear();
                    foreach (var change in retained) _undo.Push(change);
                }
                _undo.Push(new Change { Setting = setting, Before = before, After = after, Gesture = _gesture });
            }
            _redo.Clear();
            return true;
        }

        private static bool Immutable(object value) { return value == null || value is string || value.GetType().IsValueType; }

        internal RuneUndoResult Undo(Func<T, bool> canWrite, Func<T, object> read, Action<T, object> write)
        {
            return Apply(_undo, _redo, false, canWrite, read, write);
        }
        internal RuneUndoResult Redo(Func<T, bool> canWrite, Func<T, object> read, Action<T, object> write)
        {
            return Apply(_redo, _undo, true, canWrite, read, write);
        }
        private RuneUndoResult Apply(Stack<Change> source, Stack<Change> target, bool redo, Func<T, bool> canWrite, Func<T, object> read, Action<T, object> write)
        {
            // Starting a new gesture stops the next Record from merging into the change that was
            // just moved.
            BeginGesture();
            if (source.Count == 0) return RuneUndoResult.Empty;
            var change = source.Peek();
            // Undo passes Before then After and redo swaps them, so the same guard call serves
            // both directions.
            var result = RuneUndoGuard.TryUndo(redo ? change.After : change.Before, redo ? change.Before : change.After, () => canWrite(change.Setting), () => read(change.Setting), v => write(change.Setting, v));
            if (result == RuneUndoResult.Applied)
            {
                source.Pop();
                target.Push(change);
            }
            return result;
        }
    }

    internal static class RuneEnumBits
    {
        internal static ulong Read(object value)
        {
            var storage = Enum.GetUnderlyingType(value.GetType());
            // Signed storage goes through Int64 and is reinterpreted, so an int-backed value of -1
            // reads as all 64 bits set.
            return storage == typeof(ulong) || storage == typeof(uint)
                || storage == typeof(ushort) || storage == typeof(byte)
                ? Convert.ToUInt64(value)
                : unchecked((ulong)Convert.ToInt64(value));
        }
    }

}
