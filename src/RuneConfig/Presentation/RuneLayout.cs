/*
 * Derives the main window's regions from one flag: whether the mod list is collapsed. ModWidth is
 * 76 collapsed or 268 expanded, and ContentX, the section column, back, forward and the tab strip
 * all move with it. Their right edges stay fixed at 1438 for the body and 1386 for the tabs.
 * Expanded, ContentX is 512 and Body is 926 wide; collapsed, ContentX is 320 and Body widens to
 * 1118.
 */
using System;

namespace RuneConfig.Presentation
{
    public readonly struct RuneLayout
    {
        public readonly bool Collapsed;

        public RuneLayout(bool collapsed)
        {
            Collapsed = collapsed;
        }

        public float ModWidth { get { return Collapsed ? 76 : 268; } }
        public float ContentX { get { return ModWidth + 244; } }
        public Box Mods { get { return new Box(16, 264, ModWidth - 32, 564); } }
        public Box Collapse { get { return new Box(ModWidth - 48, 100, 32, 36); } }
        public Box Sections { get { return new Box(ModWidth + 16, 204, 204, 638); } }
        public Box Body { get { return new Box(ContentX, 246, 1438 - ContentX, 596); } }
        /// <summary>
        /// With the console open, ConsoleBody (y 246–559) and ConsoleDrawer (y 575–842) split
        /// Body's height and share its bottom edge at 842.
        /// </summary>
        public Box ConsoleBody { get { return new Box(ContentX, 246, 1438 - ContentX, 313); } }
        public Box ConsoleDrawer { get { return new Box(ContentX, 575, 1438 - ContentX, 267); } }
        public Box ConsoleInput { get { return new Box(ContentX + 18, 788, 1092 - ContentX, 36); } }
        public Box ConsoleButton { get { return new Box(16, 854, ModWidth - 32, 35); } }
        /// <summary>
        /// The tab strip starts at ModWidth + 122, 14 past Forward's right edge.
        /// </summary>
        public Box ModTabs { get { return new Box(ModWidth + 122, 100, 1386 - ModWidth - 122, 42); } }
        public Box Back { get { return new Box(ModWidth + 30, 103, 36, 36); } }
        public Box Forward { get { return new Box(ModWidth + 72, 103, 36, 36); } }
        /// <summary>The header background may start a window drag, but not the
        /// custom buttons and interactive header controls placed over it.</summary>
        public static bool HeaderCanDrag(float x, float y)
        {
            return Header.Contains(x, y) && !RuneGeometry.Search.Contains(x, y)
                && !RuneGeometry.Profiles.Contains(x, y)
                && !RuneGeometry.Tools.Contains(x, y)
                && !RuneGeometry.Help.Contains(x, y)
                && !RuneGeometry.Close.Contains(x, y);
        }
        public static readonly Box Header = new Box(12, 8, 1450, 76);
        public static Box Info(float y, bool compact = false) { return new Box(1306, y + (compact ? 5 : 15), 30, 38); }
        public static Box InfoPopup(Box anchor)
        {
            // The 520-wide popup is right-aligned to the anchor and placed 8 below it, then
            // clamped. The Y limit of 514 makes its 328-unit height end by 842. For the info
            // button at x 1306 (right edge 1336), X is 816.
            return new Box(RuneGeometry.Clamp(anchor.Right - 520, 16, 938), RuneGeometry.Clamp(anchor.Bottom + 8, 98, 514), 520, 328);
        }
        /// <summary>Keeps the window fully on screen when it is larger than or
        /// close to the available canvas.</summary>
        public static Box ClampWindow(Box window, float screenWidth, float screenHeight)
        {
            // Math.Max(0, ...) keeps the upper limit from going negative, so a window wider or
            // taller than the screen is pinned to 0 on that axis.
            return new Box(
                RuneGeometry.Clamp(window.X, 0, Math.Max(0, screenWidth - window.W)),
                RuneGeometry.Clamp(window.Y, 0, Math.Max(0, screenHeight - window.H)),
                window.W, window.H);
        }
    }
}
