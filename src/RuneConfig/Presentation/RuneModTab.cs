/*
 * Models a tabbed browser: each RuneModTab holds its live page state inherited from RuneTabPage
 * plus its own back/forward list of page snapshots, and RuneBrowserState owns the open tabs, a
 * list of recently closed ones, the active tab id and console state. Navigate and Go call Remember
 * first so the slot at HistoryIndex reflects the page being left before it is replaced. Normalize
 * repairs loaded state by clamping sizes and scroll values, replacing missing or duplicate ids and
 * re-syncing each tab's current history entry.
 */
#nullable enable annotations
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace RuneConfig.Presentation;

/// <summary>Typed mod-tab browser history.</summary>
public class RuneTabPage
{
    public string PluginGuid {get;set;} = "";
    public string Title {get;set;} = "";
    public string Search {get;set;} = "";
    public string? Category {get;set;}
    public int Filter {get;set;}
    public float ScrollY {get;set;}
    public float SectionScrollX {get;set;}
    public float SectionScrollY {get;set;}
    public float SidebarScrollY {get;set;}
    /// <summary>
    /// Maps section keys to collapsed flags; Snapshot and CopyFrom build new dictionaries so
    /// history entries never share one with the live page.
    /// </summary>
    public Dictionary<string,bool> Collapsed {get;set;}=new();
}

public sealed class RuneModTab:RuneTabPage
{
    public string Id {get;set;} = Guid.NewGuid().ToString("N");
    public List<RuneTabPage> History {get;set;}=new();
    /// <summary>
    /// -1 means no history yet, in which case Remember appends the first snapshot instead of
    /// overwriting.
    /// </summary>
    public int HistoryIndex {get;set;} = -1;
    public RuneTabPage Snapshot()=>new(){PluginGuid=PluginGuid,Title=Title,Category=Category,Search=Search,Filter=Filter,ScrollY=ScrollY,SectionScrollX=SectionScrollX,SectionScrollY=SectionScrollY,SidebarScrollY=SidebarScrollY,Collapsed=new(Collapsed)};
    public void CopyFrom(RuneTabPage p){PluginGuid=p.PluginGuid;Title=p.Title;Category=p.Category;Search=p.Search;Filter=p.Filter;ScrollY=p.ScrollY;SectionScrollX=p.SectionScrollX;SectionScrollY=p.SectionScrollY;SidebarScrollY=p.SidebarScrollY;Collapsed=new(p.Collapsed);}
    /// <summary>
    /// Stores scroll and collapse changes made since arriving on the page, so going back restores
    /// them.
    /// </summary>
    public void Remember(){if(HistoryIndex<0){History.Add(Snapshot());HistoryIndex=0;return;}History[HistoryIndex]=Snapshot();}
    public void Navigate(string guid,string title,string? category=null,int filter=0,string? search=null)
    {
        search ??= Search;
        // A null search keeps the current one; re-navigating to an identical page does nothing and
        // adds no history entry.
        if(PluginGuid==guid && Category==category && Filter==filter && Search==search) return;
        Remember();
        // Drops forward entries before appending the new page, so navigating after going back
        // discards the old forward path.
        History.RemoveRange(HistoryIndex+1,History.Count-HistoryIndex-1);
        // Within the same plugin collapsed sections and section scroll carry over; a different
        // plugin starts with none, while sidebar scroll is kept either way.
        bool keepRelated = PluginGuid==guid;
        CopyFrom(new RuneTabPage{PluginGuid=guid,Title=title,Category=category,Filter=filter,Search=search,Collapsed=keepRelated?Collapsed:new(),SidebarScrollY=SidebarScrollY,SectionScrollY=keepRelated?SectionScrollY:0});
        // History is capped at 40 by dropping the oldest entry, and the index then points at the
        // new last entry.
        History.Add(Snapshot()); if(History.Count>40) History.RemoveAt(0); HistoryIndex=History.Count-1;
    }
    public bool CanGo(int delta)=>HistoryIndex+delta>=0 && HistoryIndex+delta<History.Count;
    /// <summary>
    /// Saves the current page into its slot before moving, then loads the target snapshot into the
    /// live fields.
    /// </summary>
    public bool Go(int delta){ if(!CanGo(delta))return false; Remember(); HistoryIndex+=delta; CopyFrom(History[HistoryIndex]); return true; }
}

/// <summary>Unified browser/tab state.</summary>
public sealed class RuneBrowserState
{
    public int Schema {get;set;}=1;
    public List<RuneModTab> Tabs {get;set;}=new();
    public List<RuneModTab> Closed {get;set;}=new();
    public string? ActiveId {get;set;}
    public float StripScroll {get;set;}
    public bool Initialized {get;set;}
    public bool ConsoleOpen {get;set;}
    public bool SidebarCollapsed {get;set;}
    public string ConsoleDraft {get;set;}="";
    public List<string> ConsoleHistory {get;set;}=new();
    /// <summary>
    /// Active is derived from ActiveId and excluded from data-contract serialization.
    /// </summary>
    [IgnoreDataMember]
    public RuneModTab? Active=>Tabs.FirstOrDefault(x=>x.Id==ActiveId);
    public RuneModTab? Open(string guid,string title,bool duplicate)=>Open(guid,title,duplicate,null);
    public RuneModTab? Open(string guid,string title,bool duplicate=false,string? search=null)
    {
        // Blank guids return null; unless duplicate is set, an existing tab for the plugin is
        // reused and activated, and a new tab is refused once 128 are open.
        if(string.IsNullOrWhiteSpace(guid))return null; var existing=duplicate?null:Tabs.FirstOrDefault(x=>x.PluginGuid==guid); if(existing==null){ if(Tabs.Count>=128)return null; Tabs.Add(existing=new RuneModTab{PluginGuid=guid,Title=title,Search=search??""});} ActiveId=existing.Id; Initialized=true; return existing;
    }
    public bool Activate(string id){ if(!Tabs.Any(t=>t.Id==id))return false; ActiveId=id; return true; }
    /// <summary>
    /// Closed keeps the 12 most recent with the newest last; the active tab moves to whatever took
    /// the removed index, or the new last tab. Example: closing index 2 of 3 activates index 1.
    /// </summary>
    public bool Close(string id){ int i=Tabs.FindIndex(t=>t.Id==id); if(i<0)return false; var removed=Tabs[i];Tabs.RemoveAt(i); Closed.RemoveAll(t=>t.Id==id); Closed.Add(removed); if(Closed.Count>12)Closed.RemoveAt(0); if(ActiveId==id)ActiveId=Tabs.Count==0?null:Tabs[Math.Min(i,Tabs.Count-1)].Id; return true; }
    /// <summary>
    /// A reopened tab gets a fresh id if an open tab already uses its id.
    /// </summary>
    public RuneModTab? Reopen(){ if(Closed.Count==0||Tabs.Count>=128)return null; var tab=Closed[Closed.Count-1];Closed.RemoveAt(Closed.Count-1); if(Tabs.Any(t=>t.Id==tab.Id))tab.Id=Guid.NewGuid().ToString("N"); Tabs.Add(tab); ActiveId=tab.Id; return tab; }
    /// <summary>
    /// Target is clamped into range, and false is returned when the tab would not move.
    /// </summary>
    public bool Move(string id,int target){int i=Tabs.FindIndex(t=>t.Id==id);if(i<0)return false;target=Math.Max(0,Math.Min(Tabs.Count-1,target));if(i==target)return false;var item=Tabs[i];Tabs.RemoveAt(i);Tabs.Insert(target,item);return true;}
    /// <summary>
    /// Wraps both ways, and an unknown active id counts as index 0; with 4 tabs, index 0 and delta
    /// -1 give (0 - 1 + 4) % 4 = 3.
    /// </summary>
    public void Cycle(int delta){ if(Tabs.Count==0)return; int i=Tabs.FindIndex(t=>t.Id==ActiveId); ActiveId=Tabs[(Math.Max(0,i)+delta%Tabs.Count+Tabs.Count)%Tabs.Count].Id; }
    public static float Scroll(float value)=>float.IsNaN(value)||float.IsInfinity(value)?0:Math.Max(0,Math.Min(10000000,value));
    public void Normalize()
    {
        // Any schema other than 1 throws before the state is changed.
        if(Schema!=1) throw new InvalidOperationException("Unsupported workspace schema: "+Schema);
        Tabs=(Tabs??new()).Where(t=>t!=null&&!string.IsNullOrWhiteSpace(t.PluginGuid)).Take(128).ToList();
        Closed=(Closed??new()).Where(t=>t!=null&&!string.IsNullOrWhiteSpace(t.PluginGuid)).Take(12).ToList();
        var ids=new HashSet<string>();
        // Ids are deduplicated across open and closed tabs together, with later copies getting
        // fresh ids; the closing Remember writes the live page into the clamped history slot, or
        // adds one if history was empty.
        foreach(var t in Tabs.Concat(Closed)){ if(string.IsNullOrEmpty(t.Id)||!ids.Add(t.Id)){t.Id=Guid.NewGuid().ToString("N");ids.Add(t.Id);} NormalizePage(t); t.History=(t.History??new()).Where(h=>h!=null&&!string.IsNullOrWhiteSpace(h.PluginGuid)).Take(40).ToList(); foreach(var h in t.History)NormalizePage(h); t.HistoryIndex=t.History.Count==0?-1:Math.Max(0,Math.Min(t.History.Count-1,t.HistoryIndex)); t.Remember();}
        // The double Reverse keeps the newest 100 console entries while preserving their order.
        if(Active==null)ActiveId=Tabs.FirstOrDefault()?.Id; StripScroll=Scroll(StripScroll); ConsoleDraft=Limit(ConsoleDraft,2048); ConsoleHistory=(ConsoleHistory??new()).Where(x=>!string.IsNullOrWhiteSpace(x)).Select(x=>Limit(x,2048)).Reverse().Take(100).Reverse().ToList();
    }
    /// <summary>
    /// Filter is clamped to 0..3; collapse keys longer than 1024 characters are dropped and at most
    /// 2048 entries kept.
    /// </summary>
    private static void NormalizePage(RuneTabPage t){t.Title=Limit(t.Title,256);t.PluginGuid=Limit(t.PluginGuid,512);t.Search=Limit(t.Search,2048);t.Category=t.Category==null?null:Limit(t.Category,1024);t.Filter=Math.Max(0,Math.Min(3,t.Filter));t.ScrollY=Scroll(t.ScrollY);t.SectionScrollX=Scroll(t.SectionScrollX);t.SectionScrollY=Scroll(t.SectionScrollY);t.SidebarScrollY=Scroll(t.SidebarScrollY);t.Collapsed=(t.Collapsed??new()).Where(x=>x.Key!=null&&x.Key.Length<=1024).Take(2048).ToDictionary(x=>x.Key,x=>x.Value);}
    private static string Limit(string value,int max)=>string.IsNullOrEmpty(value)?"":(value.Length<=max?value:value.Substring(0,max));
}
