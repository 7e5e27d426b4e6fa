using System.Text.RegularExpressions;

namespace EvriLix.Shared.Core.Services;

/// <summary>
/// Hides the local file paths (drive-rooted such as C:\Users\... or UNC such as \\server\share\...) that a text
/// holds, so that logs and error reports carry no user's file names.
/// </summary>
public static partial class FilePathsObfuscator
{
    private const string ObfuscatedPath = "<OBFUSCATED_PATH>";

    /// <summary>
    /// A path runs from its root up to a quote, a backtick, a character that no path holds, or the end of the line.
    /// </summary>
    [GeneratedRegex(@"(?:\b[A-Za-z]:[\\/]|\\\\[^\\/\s]+[\\/])[^\r\n\t""'`<>|*?]*")]
    private static partial Regex FilePath();

    public static bool ContainsFilePath(string? text)
    {
        return !string.IsNullOrEmpty(text) && FilePath().IsMatch(text);
    }

    public static string ObfuscateFilePaths(this string? text)
    {
        return string.IsNullOrEmpty(text) ? text ?? string.Empty : FilePath().Replace(text, ObfuscatedPath);
    }
}
