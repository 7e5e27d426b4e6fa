using System.Text.RegularExpressions;

namespace EvriLix.Shared.Core;

/// <summary>
/// Hides local file paths (drive or UNC) in text that leaves the machine: log lines of other
/// loggers and Bugsnag reports. A path runs up to a quote, bracket or line end, so a path with
/// spaces is hidden whole.
/// </summary>
public static partial class FilePathsObfuscator
{
    private const string OBFUSCATED_PATH = "<OBFUSCATED_PATH>";

    [GeneratedRegex(@"(?:\b[A-Za-z]:\\|\\\\[^\\\s'""]+\\)[^'""<>|*?\r\n]*")]
    private static partial Regex FilePathRegex();

    public static bool ContainsFilePath(string text)
    {
        return !string.IsNullOrEmpty(text) && FilePathRegex().IsMatch(text);
    }

    public static string ObfuscateFilePaths(this string text)
    {
        return string.IsNullOrEmpty(text) ? text : FilePathRegex().Replace(text, OBFUSCATED_PATH);
    }
}
