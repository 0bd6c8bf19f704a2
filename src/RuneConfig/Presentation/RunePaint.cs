/*
 * Immediate-mode drawing for the desk UI through an IRuneCanvas. Shared color constants and small
 * primitives (Outline, Icon, Slider, Field) are composed into larger pieces such as Shell, Chrome,
 * rows, tabs and popups. Those pieces place content at fixed pixel coordinates, shifted by
 * RuneLayout offsets where the sidebar can collapse. Nothing is cached, so each call redraws
 * everything from its arguments.
 */
using System;

namespace RuneConfig.Presentation
{
    public static class RunePaint
    {
        public const string Accent = "#CACACA";
        public const string Gold = "#CACACA";
        public const string TextColor = "#E6E6E6";
        public const string Description = "#AAAAAA";
        public const string Muted = "#AAAAAA";
        public const string Background = "#1D1D1D";
        public const string Sidebar = "#191919";
        public const string Surface = "#262626";
        public const string Border = "#414141";
        public const string Selected = "#333333";
        /// <summary>
        /// Fills first and strokes last, so the border stays visible on top of the fill.
        /// </summary>
        public static void Outline(IRuneCanvas c, Box r, string fill = Surface, float radius = 7, string border = Border)
        { c.Round(r, fill, radius, 1f); c.Stroke(r, border, radius, 1f); }
        /// <summary>
        /// Icons are drawn on a 24-unit grid from the box's top-left, scaled by the smaller side: a
        /// 48×36 box gives k=1.5. Unknown names, such as the "all-mods" that Chrome passes, fall to
        /// the default four-square glyph.
        /// </summary>
        public static void Icon(IRuneCanvas c, string name, Box r, string color = null)
        {
            color = color ?? Description;
            float x = r.X, y = r.Y, k = Math.Min(r.W, r.H) / 24f;
            var p = new IconPen(c, x, y, k, color);
            switch (name)
            {
                case "profiles": p.Box(7,7,14,14); p.Line(3,16,3,3); p.Line(3,3,16,3); break;
                case "discord": c.Image("discord-mark", r); break;
                // The ring is a stroked square whose corner radius is half its side; the dot is a
                // small filled square with radius k.
                case "info": c.Stroke(new Box(x+2*k,y+2*k,20*k,20*k), color, 10*k); p.Line(12,10,12,17); c.Round(new Box(x+11*k,y+6*k,2*k,2*k), color, k); break;
                case "sidebar": p.Box(3,4,18,16); p.Line(9,4,9,20); break;
                case "plus": p.Line(5,12,19,12); p.Line(12,5,12,19); break;
                case "back": p.Line(15,5,8,12); p.Line(8,12,15,19); break;
                case "forward": p.Line(9,5,16,12); p.Line(16,12,9,19); break;
                case "external": p.Line(13,4,21,4); p.Line(21,4,21,12); p.Line(21,4,10,15); p.Line(8,6,4,6); p.Line(4,6,4,21); p.Line(4,21,19,21); p.Line(19,21,19,17); break;
                case "console": p.Line(4,6,10,12); p.Line(10,12,4,18); p.Line(13,18,21,18); break;
                case "close": p.Line(6,6,18,18); p.Line(18,6,6,18); break;
                case "chevron-down": p.Line(7,10,12,15); p.Line(12,15,17,10); break;
                case "chevron-right": p.Line(10,7,15,12); p.Line(15,12,10,17); break;
                case "check": p.Line(5,12,10,17); p.Line(10,17,19,7); break;
                case "lock": case "shield":
                    p.Box(5,10,14,11); p.Line(8,10,8,6); p.Line(8,6,11,3); p.Line(11,3,13,3); p.Line(13,3,16,6); p.Line(16,6,16,10); p.Line(12,14,12,17); break;
                // Fills a disc, then covers its middle with Surface to leave a ring, so the glyph
                // only looks right on Surface-colored backgrounds.
                case "magnifier": c.Round(new Box(x+3*k,y+3*k,13*k,13*k), color, 7*k); c.Round(new Box(x+5*k,y+5*k,9*k,9*k), Surface, 5*k); p.Line(15,15,21,21); break;
                case "settings": p.Line(4,6,20,6); p.Line(4,12,20,12); p.Line(4,18,20,18); c.Round(new Box(x+7*k,y+3*k,3*k,6*k), color, 1); c.Round(new Box(x+15*k,y+9*k,3*k,6*k), color, 1); c.Round(new Box(x+6*k,y+15*k,3*k,6*k), color, 1); break;
                case "star": case "star-small":
                    // Traces ten points every 36° starting at the top, alternating radius 10 and
                    // 4.7, then closes back to the first point. At i=0 the angle is -90°, giving
                    // point (12,2). Both names draw the same shape; only the box sets the size.
                    double px = 0, py = 0, fx = 0, fy = 0; int i;
                    for (i = 0; i < 10; i++)
                    {
                        double a = (i * 36 - 90) * Math.PI / 180, r0 = i % 2 == 0 ? 10 : 4.7;
                        double tx = 12 + Math.Cos(a) * r0, ty = 12 + Math.Sin(a) * r0;
                        if (i > 0) p.Line((float)px, (float)py, (float)tx, (float)ty); else { fx = tx; fy = ty; }
                        px = tx; py = ty;
                    }
                    p.Line((float)px, (float)py, (float)fx, (float)fy); break;
                case "reset": p.Line(5,9,8,5); p.Line(8,5,15,5); p.Line(15,5,20,10); p.Line(20,10,20,15); p.Line(20,15,15,20); p.Line(15,20,8,20); p.Line(5,4,5,10); p.Line(5,10,11,10); break;
                case "checkbox": p.Box(3,3,18,18); break;
                case "hammer": p.Line(5,19,15,9); p.Line(13,4,20,11); p.Line(10,7,17,14); p.Line(10,7,13,4); p.Line(17,14,20,11); break;
                case "tree": p.Line(12,3,4,15); p.Line(4,15,20,15); p.Line(20,15,12,3); p.Line(12,15,12,21); break;
                case "helmet": p.Line(5,19,5,9); p.Line(5,9,9,4); p.Line(9,4,15,4); p.Line(15,4,19,9); p.Line(19,9,19,19); p.Line(5,19,9,16); p.Line(19,19,15,16); p.Line(12,4,12,21); break;
                default: p.Box(3,3,7,7); p.Box(14,3,7,7); p.Box(3,14,7,7); p.Box(14,14,7,7); break;
            }
        }
        /// <summary>
        /// Draws the shadow first at 0.22 opacity, shifted 5 down, and then the window body over
        /// it. Two divider lines follow the layout's ModWidth and ContentX, so they move when the
        /// sidebar collapses.
        /// </summary>
        public static void Shell(IRuneCanvas c, RuneLayout layout = default(RuneLayout))
        {
            c.Round(new Box(0,5,RuneGeometry.Width,925), "#000000", 18, 0.22f);
            Outline(c, new Box(1,1,1472,926), Background, 16, "#484848");
            c.Fill(new Box(layout.ModWidth, 96, 1, 805), "#363636");
            c.Fill(new Box(layout.ContentX - 16, 164, 1, 678), "#303030");
            c.Fill(new Box(20, 83, 1434, 1), "#383838");
            c.Fill(new Box(302, 857, 1136, 1), "#363636");
            Outline(c, RuneGeometry.Search, Surface, 7, Border);
        }
        /// <summary>
        /// Any language other than "ru" gets English labels. When the layout is collapsed, the
        /// "Mods" heading is hidden and the footer hint shortens to "F1".
        /// </summary>
        public static void Chrome(IRuneCanvas c, string language, bool locked, string status = "", float transparency = RuneOpacity.DefaultTransparency, RuneLayout layout = default(RuneLayout))
        {
            bool ru = language == "ru";
            c.Image("soltafen-raven", SoltafenBrand.Logo);
            c.Text("Hugin's Desk", new Box(65,33,187,25),16,Description,"body");
            Icon(c, "magnifier", new Box(313,31,23,23), Description);
            c.Text("Ctrl F", new Box(RuneGeometry.Search.Right - 57,34,45,22), 12, Description, "body", "right");
            c.Text(ru ? "Настройки" : "Settings", new Box(1075,33,113,24), 16, Description, "body", "left");
            c.Text(ru ? "Справка" : "Help", new Box(1224,33,130,24), 16, Description, "body", "left");
            Icon(c, "close", new Box(1409,31,24,24), Description);
            if (!layout.Collapsed)
                c.Text(ru ? "Моды" : "Mods", new Box(29,109,180,26), 17, TextColor, "heading", "left");
            Icon(c, "sidebar", layout.Collapse.Inset(6), Description);
            c.Text(ru ? "РАЗДЕЛЫ" : "SECTIONS", new Box(layout.Sections.X + 12, 176, 180, 22), 12, Description, "body", "left");
            // Six dots in a 2×3 grid: i%2 picks the column and i/2 the row, 5px apart, giving x of
            // 276 or 281 and y of 35, 40 or 45.
            for (int i=0;i<6;i++) c.Round(new Box(276+(i%2)*5,35+(i/2)*5,2,2), Description, 1, 0.65f);
            c.Text(layout.Collapsed ? "F1" : "F1 / Esc", new Box(layout.Collapsed ? 28 : 32, 900, layout.ModWidth - 36, 18), 12, Description, "body", "left");
            Icon(c, locked ? "lock" : "all-mods", new Box(302,879,17,17), Description);
            c.Text(locked ? (ru ? "Управление заблокировано" : "Character controls locked") : (ru ? "Управление доступно" : "Character controls enabled"), new Box(329,878,420,25),14,Description,"body");
            if (!string.IsNullOrEmpty(status)) c.Text(status, new Box(329,900,520,22),12,Description,"body");
            c.Text(ru ? "Прозрачность" : "Transparency", new Box(828,880,128,23),14,Description,"body");
            Slider(c, RuneGeometry.Transparency, RuneOpacity.ToSlider(transparency));
            // The percentage is clamped and then truncated by the int cast, so 37.9 shows as
            // "37%".
            c.Text(((int)RuneOpacity.Clamp(transparency)) + "%", new Box(1131,880,43,24),14,TextColor,"body","right");
            Icon(c, "reset", new Box(1184,880,17,17), Description);
            c.Text(ru ? "Автосохранение" : "Auto-save on",new Box(1225,878,155,25),14,Description,"body","right");
            Icon(c,"discord",SoltafenBrand.Discord.Inset(8), Description);
        }
        public static void Navigation(IRuneCanvas c, Box r, string label, string icon, bool selected)
        {
            if (selected) c.Round(r.Inset(2), Selected, 7);
            if (!string.IsNullOrEmpty(icon)) Icon(c, icon, new Box(r.X+14,r.Y+9,24,24));
            // The label is centred vertically with (H-24)/2, and its width is clamped at zero so
            // narrow collapsed items never get a negative width.
            if (!string.IsNullOrEmpty(label)) c.Text(label, new Box(r.X+48,r.Y+(r.H-24)/2,Math.Max(0,r.W-58),26),17,selected?TextColor:Description,selected?"heading":"body");
        }
        public static void Heading(IRuneCanvas c, string title, string hint = "", RuneLayout layout = default(RuneLayout))
        { c.Text(title, new Box(layout.ContentX,166,1248 - layout.ContentX,38),26,TextColor,"heading"); if (!string.IsNullOrEmpty(hint)) c.Text(hint, new Box(layout.ContentX,204,1438 - layout.ContentX,21),13,Description,"body"); }
        /// <summary>
        /// A missing document dims the title and shows a "?" in the 38px left margin. The title
        /// width of W-76 leaves room for that marker and for the close icon at the right.
        /// </summary>
        public static void DocumentTab(IRuneCanvas c, Box r, string title, bool active, bool missing = false)
        { if (active) Outline(c, r, Selected, 8, "#505050"); else c.Round(r, Surface, 8); c.Text(title, new Box(r.X+38,r.Y+12,r.W-76,24), 15, missing ? Description : TextColor, active ? "heading" : "body"); Icon(c, "close", new Box(r.Right-27,r.Y+13,16,16), Description); if (missing) c.Text("?", new Box(r.X+12,r.Y+12,18,22), 14, Description,"body"); }
        public static void ConsoleShell(IRuneCanvas c, string language, RuneLayout layout = default(RuneLayout))
        {
            bool ru = language == "ru";
            Outline(c, layout.ConsoleDrawer, Background, 10, Border);
            Icon(c,"console",new Box(layout.ContentX + 18,590,20,20), Description);
            c.Text(ru ? "Консоль" : "Console",new Box(layout.ContentX + 48,591,145,26),16,TextColor,"heading");
            c.Text(ru ? "Enter — выполнить · Tab — дополнить · ↑↓ — история" : "Enter to run · Tab to complete · ↑↓ history",new Box(layout.ContentX + 205,591,1240 - layout.ContentX - 205,26),13,Description);
            Field(c, layout.ConsoleInput, "");
        }
        public static void Tab(IRuneCanvas c, Box r, string label, bool selected)
        { if (selected) { c.Round(new Box(r.X+3,r.Y+4,r.W-6,r.H-8),Selected,7); c.Stroke(new Box(r.X+3,r.Y+4,r.W-6,r.H-8),"#474747",7); } c.Text(label,new Box(r.X+16,r.Y+11,r.W-32,26),17,selected?TextColor:Description,"body"); }
        public static void Section(IRuneCanvas c, Box r, string label, bool collapsed)
        { Icon(c, collapsed ? "chevron-right" : "chevron-down", new Box(r.X+2,r.Y+10,20,20)); c.Text(label,new Box(r.X+32,r.Y+10,r.W-64,27),16,Description,"heading"); }
        /// <summary>
        /// The divider starts 32px in, at the row's bottom edge. Text width stops at x=958, clamped
        /// at zero, leaving room for controls to the right. Compact rows drop the description and
        /// move the title down from 9 to 13.
        /// </summary>
        public static void Row(IRuneCanvas c, Box r, string title, string description, bool compact = false, bool hovered = false) { if (hovered) c.Round(r, "#242424", 8); c.Fill(new Box(r.X+32,r.Bottom,r.W-32,1), "#313131"); c.Text(title, new Box(r.X+32,r.Y+(compact?13:9),Math.Max(0,958-r.X-32),27),18,TextColor,"body"); if (!compact)c.Text(description, new Box(r.X+32,r.Y+36,Math.Max(0,958-r.X-32),25),15,Description,"body"); }
        /// <summary>
        /// Disabled overrides both the on and off colors and adds a server notice. A checked box
        /// draws its check in Background over the Accent fill.
        /// </summary>
        public static void Toggle(IRuneCanvas c, Box r, bool on, bool disabled = false, string language = "en")
        { Box b = new Box(r.X+3,r.Y+9,20,20); Outline(c, b, disabled?Background:on?Accent:Surface, 4, disabled ? "#686868" : Accent); if (on) Icon(c, "check", new Box(b.X+1,b.Y+1,18,18), Background); if (disabled) c.Text(language == "ru" ? "Задано сервером" : "Server controlled",new Box(r.X+34,r.Y+10,185,25),14,Description,"body"); }
        /// <summary>
        /// Value is clamped to 0..1 and the track is inset 10px each side. For W=220 and 0.5, the
        /// knob centre is at 10+200·0.5=110, the filled part is 100 wide and the 14px knob starts
        /// at X+103.
        /// </summary>
        public static void Slider(IRuneCanvas c, Box r, float value)
        { value=RuneGeometry.Clamp(value,0,1); float x=10+(r.W-20)*value; c.Round(new Box(r.X+10,r.Y+10,r.W-20,4),"#4B4B4B",2); c.Round(new Box(r.X+10,r.Y+10,Math.Max(0,x-10),4),Accent,2); c.Round(new Box(r.X+x-7,r.Y+5,14,14),"#E2E2E2",7); }
        /// <summary>
        /// The text keeps a 42px right margin when a dropdown chevron is drawn and 24px otherwise.
        /// </summary>
        public static void Field(IRuneCanvas c, Box r, string value, bool dropdown = false, bool centered = false)
        { Outline(c, r); c.Text(value, new Box(r.X+12,r.Y+(r.H-23)/2,r.W-(dropdown?42:24),26),17,TextColor,"body",centered?"center":"left"); if (dropdown) Icon(c,"chevron-down",new Box(r.Right-29,r.Y+(r.H-20)/2,20,20),Description); }
        /// <summary>
        /// Icons sit in fixed columns at y+24. The lock replaces the star, which shows only when
        /// favorite or hovered. Reset appears only on hover, when resetting is allowed and the row
        /// isn't locked.
        /// </summary>
        public static void Actions(IRuneCanvas c, float y, bool favorite, bool locked, bool canReset = true, string language="en", bool hovered=false)
        { Icon(c,"info",new Box(1312,y+24,18,18),Description); if (locked) Icon(c,"lock",new Box(1348,y+24,18,18),Description); else if(favorite||hovered) Icon(c,"star",new Box(1348,y+24,18,18),Accent); if(canReset&&!locked&&hovered) Icon(c,"reset",new Box(1400,y+24,18,18),Description); }
        public static void FramedWindow(IRuneCanvas c, Box r, string title)
        { Outline(c, r, Background, 14, Border); c.Fill(new Box(r.X + 24,r.Y + 75,r.W - 48,1),Border); if (!string.IsNullOrEmpty(title)) c.Text(title,new Box(r.X + 30,r.Y + 25,r.W - 110,39),23,TextColor,"heading"); }
        /// <summary>
        /// The shadow is drawn at 0.16 opacity, 3px lower, before the Surface outline covers the
        /// box, so it shows only as a strip below the bottom edge.
        /// </summary>
        public static void Popup(IRuneCanvas c, Box r, string title)
        { c.Round(r, Background, 10); c.Round(r.Move(0,3), "#000000", 11, 0.16f); Outline(c, r, Surface, 10, "#565656"); if (!string.IsNullOrEmpty(title))c.Text(title,new Box(r.X+24,r.Y+20,r.W-70,36),23,TextColor,"heading"); }
        /// <summary>
        /// Maps 24-grid coordinates to canvas space using the icon origin and scale k; the 1.6
        /// stroke width is not scaled.
        /// </summary>
        struct IconPen { readonly IRuneCanvas canvas; readonly float x,y,k; readonly string color;
            internal IconPen(IRuneCanvas c,float x,float y,float k,string color){canvas=c;this.x=x;this.y=y;this.k=k;this.color=color;}
            internal void Line(float a,float b,float d,float e){canvas.Line(x+a*k,y+b*k,x+d*k,y+e*k,color,1.6f);} 
            /// <summary>
            /// Draws the four edges in order top, right, bottom, left, as separate lines.
            /// </summary>
            internal void Box(float a,float b,float w,float h){Line(a,b,a+w,b);Line(a+w,b,a+w,b+h);Line(a+w,b+h,a,b+h);Line(a,b+h,a,b);} }
    }
}
