/*
 * Holds brand constants and two helpers. Caption swaps either of two default captions for the
 * brand name and returns any other text unchanged. DiscordLink accepts only well-formed https
 * invite or channel links on recognised hosts and returns null for everything else.
 */
using System;

namespace RuneConfig.Presentation;

public static class SoltafenBrand
{
    public const string Name = "Hugin's Desk";
    public const string FullName = "Hugin's Desk — Configuration Manager";
    public const string LogoAsset = "soltafen-raven";
    public const string DiscordAsset = "discord-mark";
    public const string DiscordUrl = "https://discord.gg/placeholder";
    public static readonly Box Logo = new(30f, 31f, 24f, 24f);
    public static readonly Box Discord = new(1400f, 870f, 40f, 38f);

    public static string Caption(string existing) =>
        existing is "RuneConfig" or "SOLTAFEN Config" ? Name : existing;

    public static string DiscordLink(string value)
    {
        // Rejects null, unparsable or relative input, any non-https scheme, embedded user info and
        // any explicit non-default port.
        if (!Uri.TryCreate(value?.Trim(), UriKind.Absolute, out var uri) || uri.Scheme != Uri.UriSchemeHttps
            || !string.IsNullOrEmpty(uri.UserInfo) || !uri.IsDefaultPort) return null;
        var host = uri.Host.ToLowerInvariant();
        var path = uri.AbsolutePath;
        // The path must hold more than the slash, so a bare host is rejected; "/x" has length 2
        // and passes.
        var classic = host == "discord.gg" && path.Length > 1;
        // The host is lowercased first, but the path prefixes compare ordinally and are
        // case-sensitive. Each path needs at least one character past its prefix.
        var permanent = (host is "discord.com" or "www.discord.com")
            && ((path.StartsWith("/invite/", StringComparison.Ordinal) && path.Length > 8)
                || (path.StartsWith("/channels/", StringComparison.Ordinal) && path.Length > 10));
        // Returns Uri's normalised absolute form rather than the trimmed input text.
        return !classic && !permanent ? null : uri.AbsoluteUri;
    }
}
