/*
 * Sizes the profile menu from the profile count: the list gets 44 per profile, clamped to 76–306
 * (3 profiles give 132, 10 give 306). The buttons and note sit below the list.
 */
using System;

namespace RuneConfig.Presentation
{
    public readonly struct RuneProfileMenuLayout
    {
        private readonly float height;

        public RuneProfileMenuLayout(int count)
        {
            height = Math.Min(306, Math.Max(76, count * 44));
        }

        public Box Menu { get { return new Box(766, 73, 346, height + 162); } }
        public Box List { get { return new Box(782, 127, 308, height); } }
        public Box Create { get { return new Box(782, 145 + height, 148, 38); } }
        public Box Manage { get { return new Box(942, 145 + height, 148, 38); } }
        public Box Note { get { return new Box(782, 195 + height, 308, 24); } }
    }
}
