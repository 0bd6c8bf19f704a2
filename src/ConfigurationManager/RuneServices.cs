/*
 * Supports a settings manager by turning setting text into short glossary notes, building
 * collision-free identity strings, and collecting a mod's icon, owner, package and web links from
 * nearby manifest files. Profiles are snapshots of live settings, read through binding delegates.
 * RuneProfileEngine captures them, plans each value against the live binding, then applies only
 * the steps the plan marked Ready, re-checking each one just before it writes. RuneProfileStore
 * validates, loads and saves the profile library as JSON, falling back to and rotating a ".bak"
 * copy.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Collections.Generic;
using System.Text.RegularExpressions;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using RuneConfig;

namespace ConfigurationManager
{
    /// <summary>
    /// Matches a setting's text against a fixed term table and returns explanatory notes in Russian
    /// or English.
    /// </summary>
    static class RuneGlossary
    {
        sealed class Term
        {
            public Regex Pattern;
            public string Ru, En;
            public Term(string pattern, string ru, string en)
            {
                // Each Russian pattern is a stem followed by \w*, so any word continuing that stem
                // matches. Case is ignored without depending on the current culture.
                Pattern = new Regex(pattern, RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
                Ru = ru;
                En = en;
            }
        }
        static readonly Term[] Terms =
        {
            new Term(@"\b(cooldown|перезаряд\w*)\b", "Перезарядка — задержка до повторного использования.", "Cooldown — delay before an action can be used again."),
            new Term(@"\b(multiplier|множител\w*)\b", "Множитель — 1 означает исходное значение, 2 — удвоенное.", "Multiplier — 1 keeps the original value; 2 doubles it."),
            new Term(@"\b(stamina|выносливост\w*)\b", "Выносливость — ресурс для бега, атак и других действий.", "Stamina — resource spent on running, attacking and other actions."),
            new Term(@"\b(durability|прочност\w*)\b", "Прочность — запас использования предмета до ремонта.", "Durability — how much use an item has before repair."),
            new Term(@"\b(radius|радиус\w*)\b", "Радиус — расстояние от центра области до её края.", "Radius — distance from the center of an area to its edge."),
            new Term(@"\b(respawn|возрожден\w*)\b", "Возрождение — повторное появление существа или объекта.", "Respawn — a creature or object appearing again."),
            new Term(@"\b(server.?sync|synchroni[sz]\w*)\b", "Синхронизация — сервер может задавать общее значение для игроков.", "Synchronization — the server may set a shared value for players.")
        };
        /// <summary>
        /// Terms are tested in array order, and at most three notes are returned. Each note is
        /// preceded by a blank line, and the result is "" when nothing matches. Example: "cooldown
        /// radius stamina durability" yields cooldown, stamina and durability, and radius is
        /// dropped because it comes later in the array.
        /// </summary>
        internal static string Explain(string source, bool russian)
        {
            var builder = new StringBuilder();
            int matches = 0;
            foreach (var term in Terms)
                if (term.Pattern.IsMatch(source ?? ""))
                {
                    builder.Append("\n\n").Append(russian ? term.Ru : term.En);
                    if (++matches == 3) break;
                }
            return builder.ToString();
        }
    }

    static class RuneIdentity
    {
        internal static string Create(string guid, string section, string key)
        {
            // Null parts are treated as empty, so null and "" produce the same identity.
            guid = guid ?? ""; section = section ?? ""; key = key ?? "";
            // Length prefixes keep the concatenation unambiguous. ("ab","c","") gives "2:ab1:c0:"
            // while ("a","bc","") gives "1:a2:bc0:".
            return guid.Length + ":" + guid + section.Length + ":" + section + key.Length + ":" + key;
        }
    }

    sealed class RuneModMetadata
    {
        internal string Guid, Title, IconPath, Owner, Package, Website, Thunderstore, Hexium, Nexus;
        internal bool Checked { get; set; }
        internal bool Checking { get; set; }
        internal string LookupStatus { get; set; }
        /// <summary>
        /// Returns the normalized AbsoluteUri only for an absolute https URL of at most 2048
        /// characters that carries no user info. Anything else, including http links, returns null.
        /// </summary>
        internal static string WebUrl(string value)
        {
            Uri uri;
            return !string.IsNullOrWhiteSpace(value) && value.Length <= 2048 && Uri.TryCreate(value, UriKind.Absolute, out uri) &&
                uri.Scheme == Uri.UriSchemeHttps && string.IsNullOrEmpty(uri.UserInfo) ? uri.AbsoluteUri : null;
        }
        internal static bool IsHost(string url, string host)
        {
            Uri uri;
            // Matches the host exactly or any subdomain of it, ignoring case. The leading "."
            // means "notthunderstore.io" does not match "thunderstore.io". An unparseable url
            // returns false.
            return Uri.TryCreate(url, UriKind.Absolute, out uri) && (uri.Host.Equals(host, StringComparison.OrdinalIgnoreCase) || uri.Host.EndsWith("." + host, StringComparison.OrdinalIgnoreCase));
        }
        /// <summary>
        /// Expects the folder name to be "&lt;owner&gt;-&lt;name&gt;-&lt;version&gt;". Name and
        /// owner may hold only letters, digits and underscores, and version must look like 1.2.3
        /// with an optional suffix. Example: folder "Abc_Def-MyMod-1.2.3" with name "MyMod" and
        /// version "1.2.3" sets owner "Abc_Def". Because the owner cannot contain "-", no split is
        /// ambiguous.
        /// </summary>
        internal static bool PackageIdentity(string folder, string name, string version, out string owner)
        {
            owner = null;
            if (!Regex.IsMatch(name ?? "", "^[A-Za-z0-9_]+$") ||
                !Regex.IsMatch(version ?? "", @"^\d+\.\d+\.\d+(?:[-+][A-Za-z0-9.-]+)?$")) return false;
            string suffix = "-" + name + "-" + version;
            if (!folder.EndsWith(suffix, StringComparison.Ordinal)) return false;
            var found = folder.Substring(0, folder.Length - suffix.Length);
            if (!Regex.IsMatch(found, "^[A-Za-z0-9_]+$")) return false;
            owner = found;
            return true;
        }
        /// <summary>
        /// Walks up from the plugin's directory, at most 8 levels, while it stays strictly inside
        /// the plugins root. The first manifest.json found ends the walk. Malformed manifest JSON
        /// is not caught here.
        /// </summary>
        internal static RuneModMetadata Read(string guid, string title, string location, string pluginsRoot)
        {
            var metadata = new RuneModMetadata { Guid = guid, Title = title };
            if (string.IsNullOrEmpty(location) || string.IsNullOrEmpty(pluginsRoot)) return metadata;
            var root = Path.GetFullPath(pluginsRoot).TrimEnd(Path.DirectorySeparatorChar);
            // Appending the separator means the root directory itself is never searched and a
            // sibling such as "plugins2" never passes the prefix test.
            var rootPrefix = root + Path.DirectorySeparatorChar;
            var directory = new DirectoryInfo(Path.GetDirectoryName(Path.GetFullPath(location)));
            for (int i = 0; directory != null && i < 8 && directory.FullName.StartsWith(rootPrefix, StringComparison.OrdinalIgnoreCase); i++, directory = directory.Parent)
            {
                var icon = Path.Combine(directory.FullName, "icon.png");
                // IconPath is set only once, so the icon nearest the plugin wins even if the
                // manifest sits higher.
                if (metadata.IconPath == null && File.Exists(icon)) metadata.IconPath = icon;
                var manifestPath = Path.Combine(directory.FullName, "manifest.json");
                if (!File.Exists(manifestPath)) continue;
                // An oversized manifest stops the whole search instead of moving on to a parent.
                if (new FileInfo(manifestPath).Length > 256L * 1024) break;
                var manifest = JObject.Parse(File.ReadAllText(manifestPath));
                var pkg = (string)manifest["name"];
                var ver = (string)manifest["version_number"];
                string owner;
                // Owner and Package are filled only when the folder name agrees with the manifest.
                // The website and links below are still read either way.
                if (PackageIdentity(directory.Name, pkg, ver, out owner))
                {
                    metadata.Owner = owner;
                    metadata.Package = pkg;
                }
                metadata.Website = WebUrl((string)manifest["website_url"]);
                // Candidates are added in this order, and AddLink overwrites per platform, so a
                // later link for the same platform replaces an earlier one. Null or non-https
                // candidates are ignored.
                foreach (string candidate in new[] { (string)manifest["package_url"], (string)manifest["url"], metadata.Website })
                    metadata.AddLink(candidate);
                break;
            }
            return metadata;
        }
        internal void AddLink(string value)
        {
            string url = WebUrl(value);
            if (url == null) return;
            var path = new Uri(url).AbsolutePath;
            if (IsHost(url, "thunderstore.io") && Regex.IsMatch(path, @"^/(?:c/valheim/p|package)/[A-Za-z0-9_]+/[A-Za-z0-9_]+/?$")) { Thunderstore = url; return; }
            if (IsHost(url, "hexium.gg") && Regex.IsMatch(path, @"^/(?:mods|c/valheim/p)/[A-Za-z0-9_]+/[A-Za-z0-9_]+/?$")) { Hexium = url; return; }
            if (IsHost(url, "nexusmods.com") && Regex.IsMatch(path, @"^/(?:valheim|games/valheim)/mods/\d+/?$")) Nexus = url;
        }
        /// <summary>
        /// Accepts a package response only if its name and namespace match, with owner used when
        /// namespace is absent. It must also list the valheim community and give an https
        /// package_url on the platform's host. The website is optional. Input over 1 MB returns
        /// false, and parse errors are thrown.
        /// </summary>
        internal static bool ReadPackageResponse(string json, string owner, string package, string platform, out string url, out string website)
        {
            url = website = null;
            if (json == null || json.Length > 1024 * 1024) return false;
            var response = JObject.Parse(json);
            if ((string)response["name"] != package || ((string)response["namespace"] ?? (string)response["owner"]) != owner) return false;
            var listings = response["community_listings"] as JArray;
            if (listings == null || !listings.Any(l => (string)l["community"] == "valheim")) return false;
            url = WebUrl((string)response["package_url"]);
            if (url == null || !IsHost(url, platform)) return false;
            website = WebUrl((string)response["latest"]?["website_url"]);
            return true;
        }
        internal static string Search(string host, string title)
        {
            // EscapeDataString encodes the space and colon. Host "nexusmods.com" with title "Foo"
            // gives q=site%3Anexusmods.com%20Valheim%20Foo.
            return "https://www.google.com/search?q=" + Uri.EscapeDataString("site:" + host + " Valheim " + title);
        }
    }

    /// <summary>
    /// Links a stored value to a live setting through delegates. Metadata is copied by Capture and
    /// its Type is compared by Plan.
    /// </summary>
    sealed class RuneProfileBinding
    {
        internal RuneProfileValue Metadata;
        internal Func<string> Read;
        internal Func<bool> CanWrite;
        internal Func<string, string> Normalize;
        internal Action<string> Write;
    }

    /// <summary>
    /// Before holds the live value at plan time and Target holds the normalized stored value. Apply
    /// compares against both.
    /// </summary>
    sealed class RuneProfileStep
    {
        internal RuneProfileValue Value;
        internal RuneProfileBinding Binding;
        internal string Before, Target, Error;
        internal RuneProfileOutcome Outcome;
    }

    static class RuneProfileEngine
    {
        /// <summary>
        /// A binding whose read throws, returns null or returns more than 65536 characters is
        /// counted in skipped instead of aborting the capture.
        /// </summary>
        internal static List<RuneProfileValue> Capture(IEnumerable<RuneProfileBinding> bindings, out int skipped)
        {
            var values = new List<RuneProfileValue>();
            skipped = 0;
            foreach (var binding in bindings)
                try
                {
                    var value = binding.Metadata.Copy();
                    value.Value = binding.Read();
                    if (value.Value == null || value.Value.Length > 65536) throw new InvalidOperationException();
                    values.Add(value);
                }
                catch { skipped++; }
            return values;
        }

        /// <summary>
        /// Produces one step per value, in input order. A value without a binding by identity stays
        /// Missing. Otherwise the step becomes Unchanged, Ready or Locked, and it becomes Invalid
        /// when the type differs or when Read or Normalize throws.
        /// </summary>
        internal static List<RuneProfileStep> Plan(IEnumerable<RuneProfileValue> values, IDictionary<string, RuneProfileBinding> bindings)
        {
            var steps = new List<RuneProfileStep>();
            foreach (var value in values)
            {
                var step = new RuneProfileStep { Value = value, Outcome = RuneProfileOutcome.Missing };
                steps.Add(step);
                RuneProfileBinding binding;
                if (!bindings.TryGetValue(value.Identity(), out binding)) continue;
                // The binding is attached before the checks, so Invalid steps still carry it,
                // which Dirty relies on.
                step.Binding = binding;
                try
                {
                    if (value.Type != binding.Metadata.Type) throw new InvalidOperationException("Setting type changed.");
                    step.Before = binding.Read();
                    step.Target = binding.Normalize(value.Value);
                    step.Outcome = step.Before == step.Target ? RuneProfileOutcome.Unchanged :
                        binding.CanWrite() ? RuneProfileOutcome.Ready : RuneProfileOutcome.Locked;
                }
                catch (Exception exception)
                {
                    step.Outcome = RuneProfileOutcome.Invalid;
                    step.Error = exception.Message;
                }
            }
            return steps;
        }

        internal static void Apply(IList<RuneProfileStep> steps)
        {
            foreach (var step in steps)
            {
                // Only steps that Plan marked Ready are written. Missing, Unchanged, Locked and
                // Invalid steps are left as they are.
                if (step.Outcome != RuneProfileOutcome.Ready) continue;
                try
                {
                    // Each step is re-checked because the setting may have changed since Plan. A
                    // changed live value becomes Conflict, and a different normalization result
                    // becomes Invalid.
                    if (!step.Binding.CanWrite()) step.Outcome = RuneProfileOutcome.Locked;
                    else if (step.Binding.Read() != step.Before) step.Outcome = RuneProfileOutcome.Conflict;
                    else if (step.Binding.Normalize(step.Value.Value) != step.Target) step.Outcome = RuneProfileOutcome.Invalid;
                    else
                    {
                        step.Binding.Write(step.Target);
                        // Reading back after writing catches a setting that altered or refused the
                        // value, which is marked PartialVerified.
                        step.Outcome = step.Binding.Read() == step.Target ? RuneProfileOutcome.Applied : RuneProfileOutcome.PartialVerified;
                    }
                }
                catch (Exception exception)
                {
                    step.Outcome = RuneProfileOutcome.Failed;
                    step.Error = exception.Message;
                }
            }
        }

        internal static bool Dirty(IEnumerable<RuneProfileStep> steps)
        {
            // Any bound step other than Unchanged counts, including Locked, Invalid, Conflict and
            // Failed. Missing steps never count.
            return steps.Any(s => s.Binding != null && s.Outcome != RuneProfileOutcome.Unchanged);
        }
    }

    static class RuneProfileStore
    {
        /// <summary>
        /// 16 MiB limit, checked on file length when reading and on UTF-8 byte count when saving.
        /// </summary>
        internal const int MaxBytes = 1024 * 1024 * 16;
        /// <summary>
        /// TypeNameHandling.None stops the JSON from choosing .NET types, and MaxDepth limits
        /// nesting to 16.
        /// </summary>
        static readonly JsonSerializerSettings Options = new JsonSerializerSettings
        {
            TypeNameHandling = TypeNameHandling.None,
            MaxDepth = 16,
            Formatting = Formatting.Indented
        };

        internal static RuneProfileLibrary Clone(RuneProfileLibrary library)
        {
            // Deep copy by round-tripping through JSON, so only serialized members survive.
            return JsonConvert.DeserializeObject<RuneProfileLibrary>(JsonConvert.SerializeObject(library, Options), Options);
        }

        /// <summary>
        /// Requires schema 1 and at most 64 profiles. Ids must be 32 hex digits without hyphens and
        /// unique by ordinal comparison. Names must be non-blank, at most 48 characters, free of
        /// control characters and unique ignoring case, so "Main" and "main" clash. ActiveId and
        /// the recovery's previous id must be null or known.
        /// </summary>
        internal static void Validate(RuneProfileLibrary library)
        {
            if (library == null || library.Schema != 1 || library.Profiles == null || library.Profiles.Count > 64)
                throw new InvalidDataException("Unsupported or malformed profile library.");
            var ids = new HashSet<string>(StringComparer.Ordinal);
            var names = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (var profile in library.Profiles)
            {
                Guid id;
                if (profile == null || !Guid.TryParseExact(profile.Id, "N", out id) || !ids.Add(profile.Id) ||
                    string.IsNullOrWhiteSpace(profile.Name) || profile.Name.Length > 48 || profile.Name.Any(char.IsControl) || !names.Add(profile.Name))
                    throw new InvalidDataException("Invalid or duplicate profile identity/name.");
                ValidateValues(profile.Values);
            }
            if (library.ActiveId != null && !ids.Contains(library.ActiveId))
                throw new InvalidDataException("Unknown active profile.");
            if (library.Recovery != null)
            {
                ValidateValues(library.Recovery.Values);
                if (library.Recovery.PreviousActiveId != null && !ids.Contains(library.Recovery.PreviousActiveId))
                    throw new InvalidDataException("Unknown recovery profile.");
            }
        }

        static void ValidateValues(List<RuneProfileValue> values)
        {
            // Section may be empty but not null, and Mod is optional. Every value must have a
            // distinct identity.
            if (values == null || values.Count > 20000)
                throw new InvalidDataException("Too many profile values.");
            var identities = new HashSet<string>(StringComparer.Ordinal);
            foreach (var value in values)
                if (value == null || string.IsNullOrEmpty(value.Guid) || string.IsNullOrEmpty(value.Key) || string.IsNullOrEmpty(value.Type) ||
                    value.Section == null || value.Value == null || value.Guid.Length > 512 || value.Section.Length > 1024 ||
                    value.Key.Length > 1024 || value.Type.Length > 1024 || (value.Mod?.Length ?? 0) > 512 || value.Value.Length > 65536 ||
                    !identities.Add(value.Identity()))
                    throw new InvalidDataException("Invalid or duplicate profile value.");
        }

        static RuneProfileLibrary Read(string path)
        {
            // Size is checked before the text is read. A null deserialization result fails
            // Validate.
            if (new FileInfo(path).Length > MaxBytes) throw new InvalidDataException("Profile library exceeds 16 MB.");
            var library = JsonConvert.DeserializeObject<RuneProfileLibrary>(File.ReadAllText(path), Options);
            Validate(library);
            return library;
        }

        /// <summary>
        /// Tries the main file first, then ".bak", and returns the first one that reads and
        /// validates. Returns null with the last warning when files exist but none is usable, and a
        /// new library when neither exists. Exception types outside the filter propagate.
        /// </summary>
        internal static RuneProfileLibrary Load(string path, out string warning)
        {
            warning = null;
            bool seen = false;
            foreach (string candidate in new[] { path, path + ".bak" })
                if (File.Exists(candidate))
                {
                    seen = true;
                    try
                    {
                        var library = Read(candidate);
                        if (candidate != path) warning = "Recovered profiles from backup.";
                        return library;
                    }
                    catch (Exception e) when (e is IOException || e is InvalidDataException || e is UnauthorizedAccessException || e is JsonException || e is InvalidOperationException)
                    {
                        warning = "Could not read profiles: " + e.Message;
                    }
                }
            return seen ? null : new RuneProfileLibrary();
        }

        internal static void Save(string path, RuneProfileLibrary library)
        {
            // Validation and the size check run before anything touches disk, so a bad library
            // leaves existing files intact.
            Validate(library);
            string json = JsonConvert.SerializeObject(library, Options);
            if (Encoding.UTF8.GetByteCount(json) > MaxBytes) throw new InvalidDataException("Profile library exceeds 16 MB; existing data retained.");
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            // A unique temp name in the same directory keeps Replace and Move on one volume.
            string temporary = path + "." + Guid.NewGuid().ToString("N") + ".tmp";
            try
            {
                File.WriteAllText(temporary, json, new UTF8Encoding(false));
                if (File.Exists(path))
                {
                    bool goodOld = false;
                    // Only a current file that reads and validates becomes ".bak". A corrupt one
                    // is discarded, and the older backup is left untouched.
                    try { Read(path); goodOld = true; }
                    catch (Exception e) when (e is IOException || e is InvalidDataException || e is UnauthorizedAccessException || e is JsonException || e is InvalidOperationException) { }
                    File.Replace(temporary, path, goodOld ? path + ".bak" : null);
                }
                else File.Move(temporary, path);
            }
            finally
            {
                // Removes the temp file when Replace or Move failed partway.
                if (File.Exists(temporary)) File.Delete(temporary);
            }
        }
    }
}
