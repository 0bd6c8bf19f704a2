/*
 * Picks UI fonts from a platform-specific preference list, keeping only those that are installed.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace RuneConfig.Presentation
{
    public static class RuneFontPolicy
    {
        public static string[] Candidates(IEnumerable<string> installed,bool mac)
        {
            var set=new HashSet<string>(installed??Enumerable.Empty<string>(),StringComparer.OrdinalIgnoreCase);
            var wanted=mac?new[]{"Helvetica Neue","Helvetica","Arial","Verdana"}:new[]{"Segoe UI","Arial","Liberation Sans","DejaVu Sans"};
            // The result keeps preference order and the list's own spelling. On mac, installed
            // {"arial","Helvetica"} yields ["Helvetica","Arial"]. A null installed list yields an
            // empty array.
            return wanted.Where(set.Contains).ToArray();
        }
    }
}
