/*
 * Builds the X-EvriLix-Client header value from the platform, the app version and the Windows
 * build and release. Create reads the live build and the registry release, then passes them to
 * Format, which picks the OS tag.
 */
using System;
using System.Linq;
using Microsoft.Win32;

namespace EvriLix.Shared.Data;

public static class EvriLixClientHeader
{
    public const string NAME = "X-EvriLix-Client";

    private const string WINDOWS_VERSION_KEY = @"SOFTWARE\Microsoft\Windows NT\CurrentVersion";
    private const int MAX_FIELD_LENGTH = 32;
    private const int FIRST_WINDOWS_11_BUILD = 22000;

    public static string Create(string platform, Version appVersion) =>
        Format(
            platform,
            appVersion,
            Environment.OSVersion.Version.Build,
            ReadWindowsRelease());

    internal static string Format(
        string platform,
        Version appVersion,
        int osBuild,
        string? windowsRelease)
    {
        // Builds at or above 22000 are tagged Windows 11, so 19045 gives Windows 10.
        var osTag = osBuild >= FIRST_WINDOWS_11_BUILD
            ? "Windows 11"
            : "Windows 10";

        var withRelease = $"{osTag} {windowsRelease}";
        // The release is appended only if it is non-empty, all ASCII letters or digits, and the
        // result fits 32 characters, e.g. "Windows 11 23H2".
        if (!string.IsNullOrEmpty(windowsRelease) &&
            windowsRelease.All(char.IsAsciiLetterOrDigit) &&
            withRelease.Length <= MAX_FIELD_LENGTH)
        {
            osTag = withRelease;
        }

        return $"client=\"{platform}\", version=\"{appVersion}\", os=\"{osTag}\"";
    }

    private static string? ReadWindowsRelease()
    {
        try
        {
            using var currentVersion = Registry.LocalMachine.OpenSubKey(WINDOWS_VERSION_KEY);
            // DisplayVersion is preferred; ReleaseId is used when it is absent or not a string.
            return currentVersion?.GetValue("DisplayVersion") as string
                   ?? currentVersion?.GetValue("ReleaseId") as string;
        }
        catch (Exception ex) when (
            ex is System.Security.SecurityException or
                  UnauthorizedAccessException or
                  System.IO.IOException)
        {
            // On these access errors the header falls back to the bare OS tag.
            return null;
        }
    }
}
