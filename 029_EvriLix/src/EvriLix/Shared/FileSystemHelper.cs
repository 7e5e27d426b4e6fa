/*
 * Path and file-system helpers: spotting temporary files by name, converting Unix seconds to
 * Windows file times, refusing network drives, testing whether a path lies under a root, and
 * expanding paths that begin with a known-folder GUID.
 */
using EvriLix.Shared.Data;
using System.Runtime.InteropServices;
using Windows.Win32;
using Windows.Win32.Foundation;
using Windows.Win32.UI.Shell;

namespace EvriLix.Shared;

public static class FileSystemHelper
{
    private const uint DriveRemote = 4;

    public static bool IsTemporaryFile(string path)
    {
        string fileName = Path.GetFileName(path);
        // Prefixes use the culture-sensitive, case-sensitive StartsWith, while extensions match
        // ordinally ignoring case.
        return FileSystemConstants.TmpFilesPrefixes.Any(fileName.StartsWith)
            || FileSystemConstants.TmpFilesExtensions.Any(ext => fileName.EndsWith(ext, StringComparison.OrdinalIgnoreCase));
    }

    public static long FromUnixTimeSecondsToFileTime(this long time)
    {
        // Zero stays zero instead of becoming the 1970 epoch; 1 becomes 116444736010000000,
        // counted in 100 ns ticks since 1601 UTC.
        return time == 0 ? 0 : DateTimeOffset.FromUnixTimeSeconds(time).ToFileTime();
    }

    public static void ThrowIfRemoteDrive(LocalPath path)
    {
        // The first three characters, such as "C:\", name the drive root GetDriveType needs; a
        // shorter string throws.
        if (PInvoke.GetDriveType(path.ToString()[..3]) == DriveRemote)
        {
            throw new IOException("Network paths are not allowed.");
        }
    }

    public static bool IsUnderRoot(this LocalPath path, LocalPath rootPath)
    {
        return path.IsUnder(rootPath);
    }

    public static bool IsUnderRoot(this string path, LocalPath rootPath)
    {
        if (string.IsNullOrWhiteSpace(path))
            return false;
        // Only ArgumentException from parsing is turned into false; other exceptions propagate.
        try
        {
            var parsedPath = LocalPath.Parse(path);
            return parsedPath.IsUnder(rootPath);
        }
        catch (ArgumentException)
        {
            // A path that cannot be parsed cannot be under any root.
            return false;
        }
    }

    public static bool IsUnderRoot(this string path, string rootPath)
    {
        if (string.IsNullOrWhiteSpace(path) || string.IsNullOrWhiteSpace(rootPath))
            return false;
        try
        {
            var parsedPath = LocalPath.Parse(path);
            var parsedRootPath = LocalPath.Parse(rootPath);
            return parsedPath.IsUnder(parsedRootPath);
        }
        catch (ArgumentException)
        {
            return false;
        }
    }

    public static string? ExpandKnownFolderPath(string path)
    {
        // Input such as "{guid}\Sub\file" becomes the known folder's path joined with "Sub\file";
        // input without a leading brace is returned unchanged.
        if (!path.StartsWith('{'))
            return path;

        var end = path.IndexOf('}');
        // A missing closing brace, an invalid GUID or an unknown folder yields null.
        if (end < 0 || !Guid.TryParse(path.AsSpan(1, end - 1), out var id))
            return null;

        if (GetKnownFolderPath(id) is not { } knownPath)
            return null;

        // Leading backslashes are trimmed so Path.Join inserts exactly one separator; a bare
        // "{guid}" returns the folder path itself.
        var rest = path.AsSpan(end + 1).TrimStart('\\');
        return Path.Join(knownPath.AsSpan(), rest);
    }

    public static unsafe string? GetKnownFolderPath(Guid folderId)
    {
        PWSTR pathPWSTR = default;
        try
        {
            if (PInvoke.SHGetKnownFolderPath(folderId, KNOWN_FOLDER_FLAG.KF_FLAG_DEFAULT, default, out pathPWSTR).Failed)
            {
                return null;
            }

            return pathPWSTR.ToString();
        }
        finally
        {
            // The shell allocates this buffer, so it is released with FreeCoTaskMem after ToString
            // has copied it, even when the call failed.
            if (pathPWSTR.Value != null)
            {
                Marshal.FreeCoTaskMem((IntPtr)pathPWSTR.Value);
            }
        }
    }
}
