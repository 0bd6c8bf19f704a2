/*
 * Data for help pages. Each row's Keys is built by splitting on '\n' into lines and then on '|'
 * into key parts. Heights are computed from line counts so a topic's scroll extent can be summed.
 */
using System;

namespace RuneConfig.Presentation
{
    public sealed class RuneHelpRow
    {
        public readonly string Title;public readonly string Detail;public readonly string[][] Keys;
        public RuneHelpRow(string title,string detail,string keys){Title=title;Detail=detail;Keys=Array.ConvertAll(keys.Split('\n'),line=>line.Split('|'));}
        /// <summary>
        /// Taller of the text block (74 plus 20 per extra detail line) and the key column (32 per
        /// key line plus 20). Two detail lines and three key lines give max(94,116)=116.
        /// </summary>
        public float Height{get{return Math.Max(74+(Detail.Split('\n').Length-1)*20,Keys.Length*32+20);}}
    }

    public sealed class RuneHelpTopic
    {
        public readonly string Title;public readonly string Subtitle;public readonly string Note;public readonly string Icon;public readonly RuneHelpRow[] Rows;
        public RuneHelpTopic(string title,string subtitle,string note,string icon,params RuneHelpRow[] rows){Title=title;Subtitle=subtitle;Note=note;Icon=icon;Rows=rows;}
        /// <summary>
        /// The note takes 22 per line plus 34, then each row adds its height plus an 8 gap. A
        /// one-line note with one 116 row gives 56+124=180.
        /// </summary>
        public float ContentHeight{get{float y=Note.Split('\n').Length*22+34;foreach(var r in Rows)y+=r.Height+8;return y;}}
    }
}
