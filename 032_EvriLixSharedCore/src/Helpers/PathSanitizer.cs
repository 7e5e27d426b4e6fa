using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace EvriLix.Shared.Core.Helpers;

/// <summary>
/// Turns names that Windows refuses (characters it forbids, device names such as CON or LPT1, names over 255
/// characters) into names it accepts, the same way each time, so that a cloud name always maps to one local name.
/// </summary>
public static partial class PathSanitizer
{
    private const char Replacement = '_';
    private const int MaxNameLength = 255;

    private static readonly char[] ForbiddenCharacters = ['<', '>', ':', '"', '/', '\\', '|', '?', '*'];

    private static readonly string[] DeviceNames =
    [
        "CON", "PRN", "AUX", "NUL",
        "COM0", "COM1", "COM2", "COM3", "COM4", "COM5", "COM6", "COM7", "COM8", "COM9",
        "LPT0", "LPT1", "LPT2", "LPT3", "LPT4", "LPT5", "LPT6", "LPT7", "LPT8", "LPT9"
    ];

    /// <summary>
    /// A name ending in ".{GUID}" makes the shell open the folder as that class's special folder (the "God mode" folder).
    /// </summary>
    [GeneratedRegex(@"\.\{[0-9A-Fa-f]{8}-[0-9A-Fa-f]{4}-[0-9A-Fa-f]{4}-[0-9A-Fa-f]{4}-[0-9A-Fa-f]{12}\}$")]
    private static partial Regex ShellClassSuffix();

    [GeneratedRegex(@"[^\\/]+")]
    private static partial Regex PathSegment();

    /// <summary>
    /// A file name: too long a name keeps its extension and loses the end of its base name.
    /// </summary>
    public static string SanitizeFile(string name)
    {
        var sanitized = SanitizeName(name);
        if (sanitized.Length <= MaxNameLength)
            return sanitized;

        var extension = Path.GetExtension(sanitized);
        if (extension.Length >= MaxNameLength)
            return sanitized[..MaxNameLength];

        return sanitized[..(MaxNameLength - extension.Length)] + extension;
    }

    /// <summary>
    /// A directory name: too long a name is cut at 255 characters.
    /// </summary>
    public static string SanitizeDir(string name)
    {
        var sanitized = SanitizeName(name);
        return sanitized.Length <= MaxNameLength ? sanitized : sanitized[..MaxNameLength];
    }

    /// <summary>
    /// Windows drops a trailing dot or space from a name it creates; each one at the end is replaced instead.
    /// </summary>
    public static string NeutralizeTrailingDotOrSpace(string name)
    {
        var kept = name.TrimEnd('.', ' ');
        return kept + new string(Replacement, name.Length - kept.Length);
    }

    /// <summary>
    /// A name that the shell would open as a special folder gets the dot before its class id replaced.
    /// </summary>
    public static string NeutralizeShellActingName(string name)
    {
        var suffix = ShellClassSuffix().Match(name);
        return suffix.Success ? name[..suffix.Index] + Replacement + name[(suffix.Index + 1)..] : name;
    }

    /// <summary>
    /// True for a directory whose name makes the shell open it as a special folder.
    /// </summary>
    public static bool IsGodModeDir(string path)
    {
        return ShellClassSuffix().IsMatch(path.TrimEnd('\\', '/'));
    }

    /// <summary>
    /// Sanitizes each segment of <paramref name="path"/> (the last as a file when <paramref name="isFile"/>);
    /// returns true when that changed the path, which is then in <paramref name="sanitizedPath"/>.
    /// </summary>
    public static bool TrySanitizeFullPath(string path, bool isFile, out string sanitizedPath)
    {
        var trimmedLength = path.TrimEnd('\\', '/').Length;
        sanitizedPath = PathSegment().Replace(path, segment =>
            isFile && segment.Index + segment.Length == trimmedLength ? SanitizeFile(segment.Value) : SanitizeDir(segment.Value));

        return !string.Equals(sanitizedPath, path, StringComparison.Ordinal);
    }

    private static string SanitizeName(string name)
    {
        var builder = new StringBuilder(name.Length + 1);
        foreach (var character in name)
            builder.Append(character < ' ' || ForbiddenCharacters.Contains(character) ? Replacement : character);

        var baseName = builder.ToString().Split('.')[0].TrimEnd(' ');
        if (IsDeviceName(baseName))
            builder.Insert(baseName.Length, Replacement);

        return builder.ToString();
    }

    /// <summary>
    /// Whether the name, with or without an extension, in any case, is a device name that Windows keeps for itself.
    /// </summary>
    public static bool IsDeviceName(string name)
    {
        var baseName = name.Split('.')[0].TrimEnd(' ');
        return DeviceNames.Any(device => device.Equals(baseName, StringComparison.OrdinalIgnoreCase));
    }
}
