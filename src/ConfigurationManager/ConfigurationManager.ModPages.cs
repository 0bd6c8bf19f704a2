/*
 * Shows a source button for the selected mod that opens its package page when one is known, or
 * else a menu of search links. When no page is known but the owner and package name are, the first
 * draw starts one background request to the address in the Package API setting. The worker only
 * builds an action and enqueues it, and Update drains the queue through ApplyLookups, so metadata
 * changes only on the main thread. The Checking and Checked flags limit the request to one per
 * metadata object, and _sourceLinks being null means the menu is closed.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Net;
using System.Threading;
using BepInEx.Configuration;
using ConfigurationManager.Utilities;
using RuneConfig.Presentation;
using UnityEngine;

namespace ConfigurationManager
{
    /// <summary>Mod pages: the shown mod's package page, its background lookup on the package site, and search links.</summary>
    public partial class ConfigurationManager
    {
        /// <summary>
        /// Height of one source menu row; SourceMenu and DrawSourceMenu both use it, so the rows
        /// and the box's height stay in step.
        /// </summary>
        private const float SourceLinkHeight = 42f;
        /// <summary>Lookup results, applied on the main thread in Update.</summary>
        private readonly ConcurrentQueue<Action> _lookups = new ConcurrentQueue<Action>();
        private ConfigEntry<string> _packageApi;
        /// <summary>Label and address of each link in the open source menu; null while closed.</summary>
        private List<KeyValuePair<string, string>> _sourceLinks;

        /// <summary>
        /// Right-aligned under the source button and 360 wide. Rows start 70 below the top, so 84
        /// leaves 14 under the last row; three search links alone give 84 + 3 × 42 = 210. Read only
        /// while _sourceLinks is not null.
        /// </summary>
        private Box SourceMenu => new Box(RuneGeometry.SourceButton.Right - 360f, RuneGeometry.SourceButton.Bottom + 6f, 360f, 84f + _sourceLinks.Count * SourceLinkHeight);

        /// <summary>
        /// Called from Awake before any draw, so LookUp can always read _packageApi; string.Format
        /// fills {0} and {1} with owner and package.
        /// </summary>
        private void BindModPages() =>
            _packageApi = Config.Bind("General", "Package API", "https://thunderstore.io/api/experimental/package/{0}/{1}/",
                "Address of the package site's record of a mod; {0} is the package's owner, {1} its name.");

        /// <summary>
        /// Picks the first known page in a fixed order; null when none is set, which puts the
        /// button into search mode.
        /// </summary>
        private static string PackagePage(RuneModMetadata metadata) => metadata.Thunderstore ?? metadata.Hexium ?? metadata.Nexus;

        /// <summary>
        /// Keeps the same order as PackagePage, so the label names the site the button will open.
        /// </summary>
        private static string SiteName(RuneModMetadata metadata) =>
            metadata.Thunderstore != null ? "Thunderstore" : metadata.Hexium != null ? "Hexium" : "Nexus Mods";

        /// <summary>The source button beside the heading, with the lookup's status under it.</summary>
        private void DrawSourceButton(RuneModMetadata metadata)
        {
            // Starts the lookup at most once: Checking blocks a second start while the request
            // runs, and Checked stays true after any result.
            if (PackagePage(metadata) == null && metadata.Owner != null && metadata.Package != null && !metadata.Checking && !metadata.Checked) LookUp(metadata);
            // Read again after LookUp, though a result can only arrive on a later frame through
            // ApplyLookups.
            string page = PackagePage(metadata);
            Box box = RuneGeometry.SourceButton;
            RunePaint.Outline(_canvas, box);
            RunePaint.Icon(_canvas, "external", new Box(box.X + 12f, box.Y + 8f, 20f, 20f), RunePaint.Description);
            _canvas.Text(page != null ? SiteName(metadata) : RuneText("Найти мод", "Find the mod"), new Box(box.X + 42f, box.Y + 6f, box.W - 52f, 24f), 15, RunePaint.TextColor);
            string tip = page != null ? RuneText("Открыть на ", "Open on ") + SiteName(metadata)
                : metadata.Checking ? RuneText("Проверяется сайт пакетов", "Checking the package site") : RuneText("Искать на сайтах модов", "Search the mod sites");
            // Clicks are ignored while a lookup runs, so the search menu is not opened for a mod
            // whose page may still arrive.
            if (_canvas.Button(box, "rune-source", tip) && !metadata.Checking)
            {
                if (page != null) Application.OpenURL(page);
                else _sourceLinks = SearchLinks(metadata);
            }
            // LookupStatus holds a keyword or, after a failure, the exception's message.
            if (metadata.LookupStatus != null)
                _canvas.Text(LookupText(metadata.LookupStatus), new Box(box.X - 120f, box.Bottom + 2f, box.W + 120f, 20f), 13, RunePaint.Description, "body", "right");
        }

        /// <summary>
        /// Unknown values fall to the default branch, so an exception message from LookUp reads as
        /// the error label followed by that message.
        /// </summary>
        private string LookupText(string status)
        {
            switch (status)
            {
                case "checking": return RuneText("проверка…", "checking…");
                case "verified": return RuneText("подтверждено", "verified");
                case "not found": return RuneText("не найдено", "not found");
                default: return RuneText("ошибка: ", "error: ") + status;
            }
        }

        private List<KeyValuePair<string, string>> SearchLinks(RuneModMetadata metadata)
        {
            var links = new List<KeyValuePair<string, string>>();
            // One search entry per host, in this order, built by RuneModMetadata.Search from the
            // mod's title; the website entry comes last and only when one is known.
            foreach (string host in new[] { "thunderstore.io", "nexusmods.com", "hexium.gg" })
                links.Add(new KeyValuePair<string, string>(RuneText("Искать на ", "Search ") + host, RuneModMetadata.Search(host, metadata.Title)));
            if (metadata.Website != null) links.Add(new KeyValuePair<string, string>(RuneText("Сайт мода", "Mod website"), metadata.Website));
            return links;
        }

        /// <summary>Asks the package site for the mod's record once, off the main thread; the result waits in the queue.</summary>
        private void LookUp(RuneModMetadata metadata)
        {
            // Set on the main thread before queuing, so the next frame's DrawSourceButton sees
            // Checking and starts no second request.
            metadata.Checking = true;
            metadata.LookupStatus = "checking";
            // Copied into locals so the worker reads no setting or metadata field; a change to the
            // Package API setting during the request does not affect it.
            string address = _packageApi.Value, owner = metadata.Owner, package = metadata.Package;
            ThreadPool.QueueUserWorkItem(_ =>
            {
                Action apply;
                try
                {
                    string json;
                    // WebClient needs only System.dll, which the game always has.
#pragma warning disable SYSLIB0014
                    try { using (var client = new WebClient()) json = client.DownloadString(string.Format(CultureInfo.InvariantCulture, address, owner, package)); }
#pragma warning restore SYSLIB0014
                    catch (WebException ex) when ((ex.Response as HttpWebResponse)?.StatusCode == HttpStatusCode.NotFound) { json = null; }
                    bool verified = RuneModMetadata.ReadPackageResponse(json, owner, package, "thunderstore.io", out string url, out string website);
                    apply = () =>
                    {
                        if (verified)
                        {
                            metadata.Thunderstore = url;
                            // A website that is already known is kept; the package's website only
                            // fills a gap.
                            if (metadata.Website == null) metadata.Website = website;
                        }
                        metadata.LookupStatus = verified ? "verified" : "not found";
                    };
                }
                catch (Exception ex)
                {
                    // GetBaseException gives the innermost cause, so the status shows the
                    // underlying error rather than a wrapper.
                    string message = ex.GetBaseException().Message;
                    apply = () => metadata.LookupStatus = message;
                }
                // Every path enqueues exactly one action that clears Checking and sets Checked, so
                // a failed lookup is not retried for this metadata.
                _lookups.Enqueue(() =>
                {
                    apply();
                    metadata.Checking = false;
                    metadata.Checked = true;
                });
            });
        }

        /// <summary>
        /// Runs every Update and drains all results queued since the last frame, in arrival order.
        /// </summary>
        private void ApplyLookups()
        {
            while (_lookups.TryDequeue(out Action apply)) apply();
        }

        /// <summary>A press outside the open source menu closes it and goes no further.</summary>
        private void SourceMenuPress(Event e, Vector2 pointer)
        {
            // A press inside the menu is left for DrawSourceMenu's buttons. A press outside closes
            // the menu and is consumed, so nothing under it reacts.
            if (_sourceLinks == null || e.type != EventType.MouseDown || SourceMenu.Contains(pointer.x, pointer.y)) return;
            _sourceLinks = null;
            e.Use();
        }

        /// <summary>
        /// Esc's step for the menu in CloseTopPanel; true means the menu was open and the key is
        /// spent.
        /// </summary>
        private bool CloseSourceMenu()
        {
            if (_sourceLinks == null) return false;
            _sourceLinks = null;
            return true;
        }

        /// <summary>The search links (and the manifest's website) under the source button; a pick opens it.</summary>
        private void DrawSourceMenu()
        {
            Box menu = SourceMenu;
            // Tips of the disabled window under the menu are not shown.
            GUITooltips.Clear();
            // Stops a press inside the menu from starting a window drag in OnGUI.
            _canvas.BlockWindowDrag(menu);
            RunePaint.Popup(_canvas, menu, RuneText("Найти мод", "Find the mod"));
            for (int i = 0; i < _sourceLinks.Count; i++)
            {
                var row = new Box(menu.X + 16f, menu.Y + 70f + i * SourceLinkHeight, menu.W - 32f, SourceLinkHeight);
                RunePaint.Navigation(_canvas, row, _sourceLinks[i].Key, "external", false);
                // Returns right after clearing _sourceLinks, because the loop condition reads its
                // Count.
                if (_canvas.Button(row, "rune-source-link-" + i))
                {
                    Application.OpenURL(_sourceLinks[i].Value);
                    _sourceLinks = null;
                    return;
                }
            }
        }
    }
}
