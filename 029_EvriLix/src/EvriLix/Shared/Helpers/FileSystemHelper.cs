using System;
using System.IO;
using System.Linq;
using EvriLix.Shared.Constants;

namespace EvriLix.Shared.Helpers;

public static class FileSystemHelper
{
    public static bool IsTemporaryFile(string path)
    {
        string? fileName = Path.GetFileName(path);

        // Prefix matching is case-sensitive while extension matching ignores case.
        return FileSystemConstants.TmpFilesPrefixes.Any(fileName.StartsWith) ||
               FileSystemConstants.TmpFilesExtensions.Any(ext => fileName.EndsWith(ext, StringComparison.OrdinalIgnoreCase));
    }

    public static long FromUnixTimeSecondsToFileTime(long time)
    {
        // Zero is kept as "no time" rather than converted to 1970-01-01.
        return time == 0 ? 0 : DateTimeOffset.FromUnixTimeSeconds(time).ToFileTime();
    }

    /// <summary>
    /// Prepends the long path prefix <c>\\?\</c> to the specified path if it is not already present.
    /// Prevents Win32 API from interpreting dots in file or folder names as a file extensions
    /// </summary>
    /// <param name="path">The path to which prefix should be added to.</param>
    /// <returns>A string containing long path with the <c>\\?\</c> prefix prepended,
    /// or the original string if it is already prefixed or empty.</returns>
    public static string EnsureLongPathPrefix(this string path)
    {
        // Null and empty pass through unchanged.
        if (string.IsNullOrEmpty(path))
        {
            return path;
        }

        // The check stops a second prefix being added, so calling twice is harmless.
        if (!path.StartsWith("\\\\?\\", StringComparison.OrdinalIgnoreCase))
        {
            return "\\\\?\\" + path;
        }

        return path;
    }

    /// <summary>
    /// Removes the long path prefix <c>\\?\</c> from the specified path if it was previously added.
    /// </summary>
    /// <param name="path">The path string that may contain the extended-length (long path) prefix.</param>
    /// <returns>The input path with the leading prefix substring removed.</returns>
    public static string StripLongPathPrefix(this string path)
    {
        if (string.IsNullOrEmpty(path))
        {
            return path;
        }

        // Example: "\\?\C:\a" becomes "C:\a"; unprefixed paths return unchanged.
        if (!path.StartsWith("\\\\?\\", StringComparison.OrdinalIgnoreCase))
        {
            return path;
        }

        // "\\?\".Length == 4
        return path.Remove(0, 4);
    }
}
