using System.Globalization;
using System.Linq;

namespace Host
{
    /// <summary>Console commands as the game and its mods register them.</summary>
    public static class SampleCommands
    {
        public static readonly string[] Creatures = { "Boar", "Deer", "Greyling", "Neck", "Troll" };
        /// <summary>The stat keys that hd_pov_affix offers; the form is part of the key.</summary>
        public static readonly string[] AffixStats = { "MaxHealthFlat", "Inc_MaxHealth", "More_MaxHealth", "Inc_MovementSpeed", "StaminaRegenFlat" };

        public static void Register()
        {
            new Terminal.ConsoleCommand("help", "Shows a list of console commands", args =>
            {
                foreach (var command in Terminal.commands.Values.OrderBy(c => c.Command)) args.Context.AddString(command.Command + " - " + command.Description);
            });
            new Terminal.ConsoleCommand("spawn", "[prefab] [amount] - Spawns a creature near you", args =>
            {
                if (args.Length < 2) { args.Context.AddString("Usage: spawn [prefab] [amount]"); return; }
                int amount = args.Length > 2 && int.TryParse(args[2], out int n) ? n : 1;
                args.Context.AddString("Spawned <color=yellow>" + amount + " × " + args[1] + "</color> <b>near you</b>");
            }, optionsFetcher: () => Creatures.ToList());
            new Terminal.ConsoleCommand("hd_pov_affix", "[stat] [flat|inc|more] [value] - Adds a stat modifier to your character", args =>
            {
                if (args.Length < 4 || !float.TryParse(args[3], NumberStyles.Float, CultureInfo.InvariantCulture, out float value))
                { args.Context.AddString("Usage: hd_pov_affix [stat] [flat|inc|more] [value]"); return; }
                // A full key is taken as its stat: the form is given by the second argument.
                string stat = System.Text.RegularExpressions.Regex.Replace(args[1], @"^(More_|Inc_)|(Flat|Pct)$", "");
                string number = value.ToString(CultureInfo.InvariantCulture), form = args[2].ToLowerInvariant();
                string shown = form == "more" ? "×" + number : (value >= 0 ? "+" : "") + number + (form == "inc" ? "%" : "");
                args.Context.AddString("Applied " + shown + " " + stat);
            }, optionsFetcher: () => AffixStats.ToList());
        }
    }
}
