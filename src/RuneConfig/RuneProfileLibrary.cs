/*
 * Keeps an in-memory library of named profiles, each holding setting values, along with the active
 * id and an optional recovery snapshot. Values are matched by Identity and stored as copies. Their
 * fields are strings and a bool, so later edits to the caller's objects do not reach the library.
 * Create and Rename validate names through CheckedName.
 */
using System;
using System.Collections.Generic;
using System.Linq;
namespace RuneConfig{
 public sealed class RuneProfileValue { public string Guid,Mod,Section,Key,Type,Value; public bool Restart;
  /// <summary>
  /// Length prefixes keep different splits apart: Guid "ab" with Section "c" gives "2:ab1:c0:",
  /// while Guid "a" with Section "bc" gives "1:a2:bc0:". Null and empty both give "0:".
  /// </summary>
  public string Identity(){return Part(Guid)+Part(Section)+Part(Key);} static string Part(string s){return (s??"").Length+":"+s;}
  public RuneProfileValue Copy(){return (RuneProfileValue)MemberwiseClone();}
 }
 public sealed class RuneProfile { public string Id,Name,UpdatedUtc; public List<RuneProfileValue> Values=new List<RuneProfileValue>(); }
 public sealed class RuneProfileRecovery { public string PreviousActiveId,CreatedUtc; public List<RuneProfileValue> Values=new List<RuneProfileValue>(); }
 public sealed class RuneProfileLibrary { public int Schema=1; public string ActiveId; public List<RuneProfile> Profiles=new List<RuneProfile>(); public RuneProfileRecovery Recovery;
  public RuneProfile Find(string id){return Profiles.FirstOrDefault(p=>p.Id==id);} 
  /// <summary>
  /// The trimmed name is both checked and returned. exceptId lets a profile keep its own name, in
  /// any casing, when renamed.
  /// </summary>
  public string CheckedName(string name,string exceptId=null){name=(name??"").Trim();if(name.Length==0||name.Length>48||name.Any(char.IsControl))throw new ArgumentException("Use 1–48 characters without line breaks.");if(Profiles.Any(p=>p.Id!=exceptId&&string.Equals(p.Name,name,StringComparison.OrdinalIgnoreCase)))throw new ArgumentException("A profile with this name already exists.");return name;}
  /// <summary>
  /// An empty value list throws before the profile is added, so a failed call leaves Profiles and
  /// ActiveId unchanged.
  /// </summary>
  public RuneProfile Create(string name,IEnumerable<RuneProfileValue> values,bool activate=true){if(Profiles.Count>=64)throw new InvalidOperationException("The limit is 64 profiles.");var p=new RuneProfile{Id=Guid.NewGuid().ToString("N"),Name=CheckedName(name),UpdatedUtc=DateTime.UtcNow.ToString("o"),Values=values.Select(v=>v.Copy()).ToList()};if(p.Values.Count==0)throw new InvalidOperationException("There are no supported settings to save.");Profiles.Add(p);if(activate)ActiveId=p.Id;return p;}
  public void Rename(string id,string name){var p=Find(id);if(p==null)throw new InvalidOperationException("Profile not found.");p.Name=CheckedName(name,id);p.UpdatedUtc=DateTime.UtcNow.ToString("o");}
  /// <summary>
  /// Merges rather than replaces: stored values stay unless an incoming value has the same
  /// identity, and the last incoming duplicate wins. Stored identities must already be distinct, or
  /// ToDictionary throws.
  /// </summary>
  public void Update(string id,IEnumerable<RuneProfileValue> values){var p=Find(id)??throw new InvalidOperationException("Profile not found.");var dict=p.Values.ToDictionary(v=>v.Identity(),v=>v.Copy(),StringComparer.Ordinal);foreach(var v in values)dict[v.Identity()]=v.Copy();p.Values=dict.Values.OrderBy(v=>v.Mod).ThenBy(v=>v.Section).ThenBy(v=>v.Key).ToList();p.UpdatedUtc=DateTime.UtcNow.ToString("o");}
  public void Remove(string id){Profiles.RemoveAll(p=>p.Id==id);if(ActiveId==id)ActiveId=null;if(Recovery?.PreviousActiveId==id)Recovery.PreviousActiveId=null;}
 }
}
