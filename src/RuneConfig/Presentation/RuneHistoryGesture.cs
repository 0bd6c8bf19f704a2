using System;

namespace RuneConfig.Presentation
{
    // Turns a stream of horizontal wheel movement into one Back / Forward
    // decision per gesture. Trackpads report many small movements, so each
    // gesture contributes at most one direction.
    public sealed class RuneHistoryGesture
    {
        private float total;
        /// <summary>
        /// The initial value lies far in the past, so the first Feed always starts a fresh gesture.
        /// </summary>
        private float last = -100;
        private bool consumed;

        public int Feed(float x, float y, float time)
        {
            // A pause longer than 0.25 s between events ends the gesture and re-arms detection.
            // Every event refreshes the timer, even a vertical or ignored one.
            if (time - last > 0.25f)
            {
                total = 0;
                consumed = false;
            }
            last = time;
            // Movement counts only when it is clearly horizontal, meaning x is more than twice y,
            // and above 0.1 noise. Otherwise the result is 0 and the gesture state is left
            // unchanged.
            if (Math.Abs(x) <= Math.Abs(y) * 2 || Math.Abs(x) <= 0.1f) return 0;
            if (consumed) return 0;
            total += x;
            // Movement must accumulate past 9 units in one direction. Opposite movements cancel
            // out in the total.
            if (Math.Abs(total) <= 9) return 0;
            consumed = true;
            // A positive total returns 1 and a negative total returns -1. After this, the gesture
            // returns 0 until the 0.25 s gap resets it.
            return total > 0 ? 1 : -1;
        }
    }
}
