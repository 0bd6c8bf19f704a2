/*
 * Rasterises an antialiased stroke from the origin to (dx, dy) into a byte alpha grid. The logical
 * box is the segment's bounds grown by half the thickness plus one, sampled at density pixels per
 * unit. OffsetX and OffsetY give that box's corner relative to the line's start. For dx 10, dy 0,
 * thickness 2 and density 2, the margin is 2, the box is 14 by 4 from (-2, -2), and the grid is 28
 * by 8.
 */
using System;

namespace RuneConfig.Presentation
{
    /// <summary>A coverage mask for one stroked line segment, including the
    /// rounded caps used by the small arrow indicators.</summary>
    public sealed class RuneLineMask
    {
        public int Width;
        public int Height;
        public float LogicalWidth;
        public float LogicalHeight;
        public float OffsetX;
        public float OffsetY;
        public byte[] Alpha;

        public static RuneLineMask Create(float dx, float dy, float thickness, float density = 2)
        {
            float margin = thickness / 2 + 1;
            RuneLineMask mask = new RuneLineMask();
            mask.OffsetX = Math.Min(0, dx) - margin;
            mask.OffsetY = Math.Min(0, dy) - margin;
            mask.LogicalWidth = Math.Abs(dx) + margin * 2;
            mask.LogicalHeight = Math.Abs(dy) + margin * 2;
            mask.Width = Math.Max(1, (int)Math.Ceiling(mask.LogicalWidth * density));
            mask.Height = Math.Max(1, (int)Math.Ceiling(mask.LogicalHeight * density));
            mask.Alpha = new byte[mask.Width * mask.Height];
            float len2 = dx * dx + dy * dy;
            for (int y = 0; y < mask.Height; y++)
            {
                for (int x = 0; x < mask.Width; x++)
                {
                    float lx = ((x + 0.5f) / mask.Width) * mask.LogicalWidth + mask.OffsetX;
                    float ly = ((y + 0.5f) / mask.Height) * mask.LogicalHeight + mask.OffsetY;
                    // Projects the pixel centre onto the segment and clamps t to 0..1, so points
                    // past either end measure to the endpoint, which rounds the caps. A
                    // zero-length segment becomes a dot.
                    float t = len2 < 0.00001f ? 0 : Math.Max(0, Math.Min(1, (lx * dx + ly * dy) / len2));
                    float px = lx - t * dx;
                    float py = ly - t * dy;
                    float distance = (float)Math.Sqrt(px * px + py * py);
                    // Coverage ramps over one pixel around the stroke edge: 1 inside, 0.5 exactly
                    // on the edge, 0 outside.
                    float coverage = Math.Max(0, Math.Min(1, (thickness / 2 - distance) * density + 0.5f));
                    // Rows are written bottom-up, so the first row of Alpha holds the largest
                    // logical y.
                    mask.Alpha[(mask.Height - 1 - y) * mask.Width + x] = (byte)Math.Round(coverage * 255);
                }
            }
            return mask;
        }
    }
}
