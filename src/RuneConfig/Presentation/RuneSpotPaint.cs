/*
 * Draws a spotlight-style search popup onto an IRuneCanvas: a fixed-width panel whose height grows
 * with the result count, plus a side bubble of keyboard hints. Shell paints the frame, search box,
 * footer and hint bubble. Result paints one hit into a box from Row. A separate guard runs a
 * setting write only when a permission check passes and the current value still equals the
 * expected one.
 */
using System;

namespace RuneConfig.Presentation;

public static class RuneSpotPaint
{
    public const float Width = 820f;
    public const float Height = 556f;
    public const float TotalWidth = 1080f;

    public static readonly Box Search = new(20f, 60f, 780f, 52f);
    public static readonly Box Rows = new(16f, 126f, 788f, 352f);
    public static readonly Box Bubble = new(838f, 0f, 242f, 204f);

    /// <summary>
    /// Height is 204 plus 44 per row, with the row count clamped to 1..8; 0 results gives 248, 3
    /// gives 336 and 20 gives 556, which equals Height.
    /// </summary>
    public static float HeightFor(int count) => 204 + Math.Max(1, Math.Min(8, count)) * 44;
    /// <summary>
    /// Rows sit at a 44-unit pitch and are 42 units tall, leaving a 2-unit gap. The index is not
    /// clamped, so index 8 starts at 478, the bottom edge of Rows.
    /// </summary>
    public static Box Row(int index) => new(Rows.X, Rows.Y + index * 44, Rows.W, 42f);

    public static void Shell(IRuneCanvas c, int count, string status)
    {
        var height = HeightFor(count);
        RunePaint.Outline(c, new Box(0, 0, Width, height), "#1D1D1D", 14f, "#414141");
        c.Image("soltafen-raven", new Box(20f, 17f, 24f, 24f));
        c.Text("Spotlight", new Box(54f, 18f, 210f, 27f), 18, "#E6E6E6", "heading");
        c.Text("Hugin's Desk", new Box(590f, 20f, 210f, 24f), 14, "#AAAAAA", "body", "right");
        RunePaint.Outline(c, Search, "#262626", 8f, "#414141");
        RunePaint.Icon(c, "magnifier", new Box(35f, 76f, 20f, 20f));
        // The divider and status line are placed from the computed height so the footer follows
        // the bottom edge; with 3 results the divider sits at 273.
        c.Fill(new Box(20f, height - 63f, 780f, 1f), "#414141");
        // A null or empty status falls back to a result-count line.
        c.Text(string.IsNullOrEmpty(status)
            ? count + " results · commands & mod settings" : status,
            new Box(24f, height - 46f, 774f, 28f), 14, "#AAAAAA");
        RunePaint.Outline(c, Bubble, "#1D1D1D", 12f, "#414141");
        c.Text("Quick controls", new Box(856f, 18f, 200f, 27f), 15, "#E6E6E6", "heading");
        var help = new[] {
            "↑ / ↓   Choose a result", "↑ at top   Previous command",
            "↓ in history   Next / draft", "Enter   Run / edit setting",
            "Tab   Complete command", "Esc / `   Close"
        };
        // Each hint line sits 23 units below the previous one, starting at 54.
        for (var i = 0; i < help.Length; i++)
            c.Text(help[i], new Box(856f, 54f + i * 23f, 208f, 23f), 12, "#AAAAAA");
    }

    public static void Result(IRuneCanvas c, RuneSpotHit hit, Box row, bool selected, string current)
    {
        if (selected) c.Round(row, "#333333", 7f);
        RunePaint.Icon(c, hit.Entry.Kind == RuneSpotKind.Command ? "console" : "settings", new Box(row.X + 12, row.Y + 11, 20, 20));
        c.Text(hit.Text, new Box(row.X + 44f, row.Y + 3f, 450f, 23f), 16, "#E6E6E6");
        // A detail set on the hit wins; otherwise commands show their description and settings
        // show their section and current value.
        var detail = hit.Detail ?? (hit.Entry.Kind == RuneSpotKind.Command
            ? hit.Entry.Description : hit.Entry.Section + " · " + current);
        c.Text(detail, new Box(row.X + 44f, row.Y + 25f, 450f, 17f), 11, "#AAAAAA");
        // The owner box ends 50 units short of the row's right edge (Right - 270 + 220).
        c.Text(hit.Entry.Owner, new Box(row.Right - 270f, row.Y + 12f, 220f, 24f), 13, "#AAAAAA", "body", "right");
    }
}

public static class RuneSpotWriteGuard
{
    /// <summary>
    /// Checks run in order: permission first, so Locked is reported even if the value also changed.
    /// Current and write are not called when locked. The write runs only when the current value
    /// still equals expected.
    /// </summary>
    public static RuneSpotWriteResult Apply(
        string expected, Func<bool> allowed,
        Func<string> current, Action write)
    {
        if (!allowed()) return RuneSpotWriteResult.Locked;
        if (current() != expected) return RuneSpotWriteResult.Conflict;
        write(); return RuneSpotWriteResult.Applied;
    }
}
