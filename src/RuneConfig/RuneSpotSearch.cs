/*
 * Turns a search string into ranked hits over a catalog. Find splits the input into words, keeps
 * numeric words as command arguments, and tries RuneSpotAffix.Parse on the whole input. Affix
 * entries are scored only from that parse and rank from 2000 up, while other entries use Score,
 * which returns at most 1000. CompleteArguments ranks a command's options from 1500 up.
 * RuneSpotNavigation moves the selection and steps through history above the first result.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using RuneConfig.Presentation;

namespace RuneConfig
{
    public static class RuneSpotAffix
    {
        /// <summary>
        /// "+10% fire res" gives Inc, 0.1 and "fire res". "x1.5 dmg" gives More, 0.5. "+5 armor"
        /// gives Flat, 5. "10 armor" is rejected for having no sign or marker, and "x2x" is
        /// rejected for having both. A comma is read as a decimal point.
        /// </summary>
        public static bool Parse(string input, out string query, out string form, out float value)
        {
            query = form = null; value = 0;
            var m = Regex.Match(input ?? "", @"^\s*(?<prefix>[x×])?(?<number>[+-]?(?:\d+(?:[.,]\d*)?|[.,]\d+))(?<suffix>[%x×])?\s+(?<query>.+)$", RegexOptions.IgnoreCase);
            if (!m.Success) return false;
            var raw = m.Groups["number"].Value; var prefix = m.Groups["prefix"].Value; var suffix = m.Groups["suffix"].Value;
            if (prefix.Length == 0 && suffix.Length == 0 && !raw.StartsWith("+") && !raw.StartsWith("-")) return false;
            if (prefix.Length > 0 && suffix.Length > 0) return false;
            if (!float.TryParse(raw.Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out value) || float.IsNaN(value) || float.IsInfinity(value)) return false;
            form = prefix.Length > 0 || suffix == "x" || suffix == "X" || suffix == "×" ? "More" : suffix == "%" ? "Inc" : "Flat";
            // More stores the factor minus one (×1.5 becomes 0.5), and a negative factor fails.
            // Inc stores a fraction (10% becomes 0.1).
            if (form == "More") { if (value < 0) return false; value -= 1; }
            else if (form == "Inc") value /= 100;
            query = m.Groups["query"].Value.Trim();
            return query.Length > 0;
        }
        /// <summary>
        /// "More_MaxHealthPct" becomes "MaxHealthPct", then "MaxHealth", then "Max Health", then
        /// "maximum health", which is the name Find gives its health bonus to.
        /// </summary>
        public static string EnglishName(string key) => Regex.Replace(Regex.Replace(Regex.Replace(key ?? "", @"^(More_|Inc_)", ""), @"(Pct|Flat)$", ""), @"([a-z0-9])([A-Z])", "$1 $2").Replace('_',' ').ToLowerInvariant().Replace("max ","maximum ");
    }
    public sealed class RuneSpotEntry
    {
        public string Id, Name, Description, Owner, OwnerGuid, Section, AffixStat;
        public string[] AffixForms;
        public RuneSpotKind Kind;
        /// <summary>
        /// Score fills these lazily and never refreshes them, so text changed afterwards keeps its
        /// old scores.
        /// </summary>
        internal string FoldedName; internal string[] NameWords, SearchWords;
    }
    public sealed class RuneSpotHit { public RuneSpotEntry Entry; public string Text, Arguments, Detail; public int Score; }
    public static class RuneSpotSearch
    {
        /// <summary>
        /// Tokens such as "5", "-1.5", ".5", "2e3" or "10%" count as numeric and become arguments.
        /// </summary>
        static readonly Regex Number = new Regex(@"^[+-]?(?:\d+(?:[.,]\d*)?|[.,]\d+)(?:[eE][+-]?\d+)?%?$", RegexOptions.Compiled);
        static string[] Words(string s) => Regex.Split((s ?? "").ToLowerInvariant(), @"[^\p{L}\p{N}_]+").Where(x=>x.Length>0).ToArray();
        /// <summary>
        /// Edit distance that counts a swap of two adjacent letters as one step, so "teh" to "the"
        /// is 1. It keeps three rolling rows, with two holding row i-2 for the swap case.
        /// </summary>
        static int Distance(string a, string b)
        {
            var prev = Enumerable.Range(0, b.Length + 1).ToArray(); var cur = new int[b.Length + 1]; var two = new int[b.Length + 1];
            for (int i = 1; i <= a.Length; i++) { cur[0]=i; for (int j=1;j<=b.Length;j++){ cur[j]=Math.Min(Math.Min(cur[j-1]+1,prev[j]+1),prev[j-1]+(a[i-1]==b[j-1]?0:1)); if(i>1&&j>1&&a[i-1]==b[j-2]&&a[i-2]==b[j-1])cur[j]=Math.Min(cur[j],two[j-2]+1);} var t=two;two=prev;prev=cur;cur=t; }
            return prev[b.Length];
        }
        static int Score(string query, RuneSpotEntry e)
        {
            var name = e.FoldedName ?? (e.FoldedName=(e.Name??"").ToLowerInvariant()); query=(query??"").Trim().ToLowerInvariant();
            // An empty query returns 1, so every entry is kept. Whole-name matches rank exact,
            // then prefix, then substring.
            if(query.Length==0) return 1; if(name==query)return 1000; if(name.StartsWith(query,StringComparison.Ordinal))return 900; if(name.Contains(query))return 800;
            var qs=Words(query); var nameTokens=e.NameWords ?? (e.NameWords=Words(name)); var all=e.SearchWords ?? (e.SearchWords=Words(name+" "+e.Description+" "+e.Owner+" "+e.Section));
            // Each query word takes its best token score: exact 100, prefix 85, contains 65, or a
            // close misspelling 50-8d. Any of these gets +25 if the token is in the name. A word
            // with no match gives 0, and the result is the integer average. For "helth pot"
            // against "health potion": 42+25 plus 85+25 is 177, and 177/2 is 88.
            int r=0; foreach(var qt in qs){int best=0; foreach(var t in all){int x=t==qt?100:t.StartsWith(qt,StringComparison.Ordinal)?85:t.Contains(qt)?65:0; if(x==0&&qt.Length>=3&&Math.Abs(t.Length-qt.Length)<=2){int d=Distance(qt,t); if(d<=(qt.Length>=6?2:1))x=50-d*8;} if(x>0&&nameTokens.Contains(t))x+=25; best=Math.Max(best,x);} if(best==0)return 0;r+=best;} return qs.Length==0?0:r/qs.Length;
        }
        /// <summary>
        /// The second word is scored against each distinct, non-empty option. The rebuilt text
        /// swaps the first word for command.Name and keeps any later words. Fewer than two words
        /// gives no hits.
        /// </summary>
        public static List<RuneSpotHit> CompleteArguments(RuneSpotEntry command, IEnumerable<string> options, string input)
        {
            var words = Regex.Split((input ?? "").Trim(), @"\s+");
            if (words.Length < 2) return new List<RuneSpotHit>();
            var q = words[1];
            var hits = new List<RuneSpotHit>();
            foreach (var arg in options.Where(x=>!string.IsNullOrEmpty(x)).Distinct(StringComparer.OrdinalIgnoreCase)) {
                var score = Score(q, new RuneSpotEntry { Name = arg });
                if(score==0)continue;
                var tail=words.Length>2?" "+string.Join(" ",words.Skip(2)):"";
                var argumentLine = command.Name+" "+arg+tail;
                hits.Add(new RuneSpotHit{Entry=command,Text=argumentLine,Arguments=arg,Score=1500+score});
            }
            return hits.OrderByDescending(h=>h.Score).ThenBy(h=>h.Text,StringComparer.OrdinalIgnoreCase).ToList();
        }
        public static List<RuneSpotHit> Find(IEnumerable<RuneSpotEntry> catalog,string input)
        {
            var raw=(input??"").Trim(); var words=Regex.Split(raw,@"\s+").Where(x=>x.Length>0).ToArray();
            var queryWords=string.Join(" ",words.Where(x=>!Number.IsMatch(x)));
            var numericWords=string.Join(" ",words.Where(x=>Number.IsMatch(x)));
            bool affix=RuneSpotAffix.Parse(raw,out var affixQuery,out var affixForm,out var affixValue);
            var hits=new List<RuneSpotHit>();
            foreach(var e in catalog)
            {
                if(e.AffixStat!=null)
                {
                    // Affix entries never fall through to normal scoring; they need a successful
                    // parse with an allowed form.
                    if(!affix||e.AffixForms==null||!e.AffixForms.Contains(affixForm))continue;
                    var s=Score(affixQuery,e);
                    var lowered = affixQuery.ToLowerInvariant().Trim();
                    // "hp", or a prefix of "health" that is at least two letters long, adds 400
                    // for maximum health.
                    if (e.Name=="maximum health" && (lowered=="hp" || (lowered.Length>=2 && "health".StartsWith(lowered, StringComparison.Ordinal)))) s += 400;
                    if(s==0)continue;
                    // This converts back to what the user typed: Inc 0.1 becomes 10, and More 0.5
                    // becomes 1.5.
                    var typed = affixForm=="Inc" ? affixValue*100 : affixForm=="More" ? affixValue+1 : affixValue;
                    var command="hd_pov_affix "+e.AffixStat+" "+affixForm.ToLowerInvariant()+" "+typed.ToString("R",CultureInfo.InvariantCulture);
                    var shown=typed.ToString("0.####",CultureInfo.InvariantCulture);
                    // Examples: "×1.5 maximum health", "+10% maximum health (increased)", and "-5
                    // maximum health".
                    var preview=affixForm=="More"?"×"+shown+" "+e.Name:(typed>=0?"+":"")+shown+(affixForm=="Inc"?"%":"")+" "+e.Name+(affixForm=="Inc"?" (increased)":"");
                    hits.Add(new RuneSpotHit{Entry=e,Text=command,Detail=preview,Arguments="",Score=2000+s});
                    continue;
                }
                var args=numericWords;var score=Score(queryWords,e);
                // If the first word alone scores at least 65 and beats the whole query, the
                // remaining words become arguments. For a command named "tp", input "tp town"
                // scores 1000 with the argument "town".
                if(e.Kind==RuneSpotKind.Command&&words.Length>1&&!Number.IsMatch(words[0])){var c=Score(words[0],new RuneSpotEntry{Name=e.Name});if(c>=65&&c>score){score=c;args=string.Join(" ",words.Skip(1));}}
                if(score==0)continue;
                hits.Add(new RuneSpotHit{
                    Entry=e,Score=score,Arguments=args,
                    Text=e.Kind==RuneSpotKind.Command?e.Name+(args.Length>0?" "+args:""):e.Name});
            }
            return hits.OrderByDescending(x=>x.Score).ThenBy(x=>x.Entry.Kind).ThenBy(x=>x.Entry.Name,StringComparer.OrdinalIgnoreCase).ThenBy(x=>x.Entry.Owner,StringComparer.OrdinalIgnoreCase).ToList();
        }
    }
    public sealed class RuneSpotNavigation
    {
        public int Selected;
        public int HistoryIndex=-1;string _draft="";
        public void Reset(){Selected=0;HistoryIndex=-1;_draft="";}
        /// <summary>
        /// With history ["a","b"] at selection 0, Up returns "b", then "a", then stays on "a". Down
        /// returns "b", then goes past the newest entry and restores the saved draft. Moving down
        /// otherwise clamps to count-1, or to 0 when empty.
        /// </summary>
        public string Move(int direction,int count,IList<string> history,string draft)
        {
            if(direction<0)
            {
                if(Selected>0){Selected--;return draft;}
                if(history.Count==0)return draft;
                if(HistoryIndex<0){_draft=draft;HistoryIndex=history.Count;}
                HistoryIndex=Math.Max(0,HistoryIndex-1);
                return history[HistoryIndex];
            }
            if(HistoryIndex>=0)
            {
                HistoryIndex++;
                if(HistoryIndex>=history.Count){HistoryIndex=-1;return _draft;}
                return history[HistoryIndex];
            }
            Selected=Math.Min(Math.Max(0,count-1),Selected+1);
            return draft;
        }
    }
}
