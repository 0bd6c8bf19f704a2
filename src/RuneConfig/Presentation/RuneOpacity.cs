/*
 * Converts between the stored transparency percent, the slider position and the background alpha,
 * and buffers slider edits until they are saved. Every path goes through Clamp, so values are
 * whole percents in 0..80 and non-finite input falls back to 12.
 */
using System;

namespace RuneConfig.Presentation
{
    /// <summary>The footer opacity setting. Its user-visible value is
    /// transparency from 0 to 80%, which maps to a background opacity
    /// from 0.2 to 1.0.</summary>
    public static class RuneOpacity
    {
        public const float DefaultTransparency = 12;
        public const float MaxTransparency = 80;

        public static float Clamp(float percent)
        {
            if (float.IsNaN(percent) || float.IsInfinity(percent)) return DefaultTransparency;
            // Rounds after clamping: 80.4 becomes 80 and 12.6 becomes 13.
            return (float)Math.Round(Math.Max(0, Math.Min(MaxTransparency, percent)));
        }

        public static float Alpha(float percent)
        {
            // 0% gives alpha 1.0, 80% gives 0.2, and the default 12% gives 0.88.
            return 1f - Clamp(percent) / 100f;
        }

        public static float ToSlider(float percent)
        {
            return Clamp(percent) / MaxTransparency;
        }

        public static float FromSlider(float value)
        {
            // A slider value of 0.5 maps to 40%; going the other way, ToSlider(12) gives 0.15.
            return Clamp(RuneGeometry.Clamp(value, 0, 1) * MaxTransparency);
        }
    }

    /// <summary>Stores the slider while it is being dragged and performs one
    /// save when the change is committed.</summary>
    public sealed class RuneOpacityState
    {
        public float Value { get; private set; }
        public bool Dirty { get; private set; }
        public float Alpha { get { return RuneOpacity.Alpha(Value); } }

        public RuneOpacityState(float value)
        {
            Reset(value);
        }

        /// <summary>
        /// Adopts a value without marking it for saving.
        /// </summary>
        public void Reset(float value)
        {
            Value = RuneOpacity.Clamp(value);
            Dirty = false;
        }

        public void Set(float value)
        {
            value = RuneOpacity.Clamp(value);
            // Only a real change after clamping marks Dirty, so repeated drag events at the same
            // whole percent lead to no save.
            if (value == Value) return;
            Value = value;
            Dirty = true;
        }

        /// <summary>
        /// Returns false without calling save when nothing changed. If save throws, the exception
        /// propagates and Dirty stays true, so a later Commit tries again.
        /// </summary>
        public bool Commit(Action<float> save)
        {
            if (!Dirty) return false;
            try
            {
                save(Value);
                Dirty = false;
                return true;
            }
            catch
            {
                Dirty = true;
                throw;
            }
        }
    }
}
