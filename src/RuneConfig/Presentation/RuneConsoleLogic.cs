/*
 * Helpers for the command console. Match filters command hints against a typed query and ranks
 * them. AddHistory keeps a bounded history list with no duplicates, newest entry last. Plain
 * strips rich-text markup tags from a string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace RuneConfig.Presentation
{
    public sealed class RuneCommandHint { public string Command; public string Description; public string Completion; }
    public static class RuneConsoleLogic
    {
        /// <summary>
        /// A hint matches when the trimmed query appears anywhere in Command or Description,
        /// ignoring case, so an empty query matches every hint. Commands that start with the query
        /// sort first, then alphabetically: for "res", "reset" comes before "preset". A null
        /// Description counts as empty, but Command must be non-null.
        /// </summary>
        public static List<RuneCommandHint> Match(IEnumerable<RuneCommandHint> commands, string query, int limit=int.MaxValue)
        {
            query=(query??"").Trim();
            return commands.Where(c=>c.Command.IndexOf(query,StringComparison.OrdinalIgnoreCase)>=0 || (c.Description??"").IndexOf(query,StringComparison.OrdinalIgnoreCase)>=0)
                .OrderBy(c=>c.Command.StartsWith(query,StringComparison.OrdinalIgnoreCase)?0:1).ThenBy(c=>c.Command,StringComparer.OrdinalIgnoreCase).Take(limit).ToList();
        }
        /// <summary>
        /// The entry is stored trimmed and cut to 2048 characters. An earlier identical entry is
        /// removed before appending, so a repeated command moves to the end. At 101 entries the
        /// oldest one, at index 0, is dropped.
        /// </summary>
        public static void AddHistory(List<string> history, string command)
        {
            command=(command??"").Trim(); if(command.Length==0) return;
            if(command.Length>2048) command=command.Substring(0,2048); history.RemoveAll(x=>x==command); history.Add(command);
            if(history.Count>100) history.RemoveRange(0,history.Count-100);
        }
        /// <summary>
        /// Only the listed tag names are removed, in opening or closing form, with or without
        /// attributes or an =value; any other angle-bracket text is kept.
        /// </summary>
        public static string Plain(string text) { return Regex.Replace(text??"", @"</?(?:color|size|b|i|u|sprite|font|link|style|alpha|voffset|cspace|mspace|mark)(?:\s+[^>]*|=[^>]*)?>",string.Empty,RegexOptions.IgnoreCase); }
    }
}
