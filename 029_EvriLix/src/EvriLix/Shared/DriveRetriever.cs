/*
 * Resolves drive roots: the executable's own drive, the root of a given path, and the file system
 * name of a drive.
 */
using System.IO;
using System.Text.RegularExpressions;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Core;
using EvriLix.Shared.Core.Helpers;
using EvriLix.Shared.Data;

namespace EvriLix.Shared;

internal partial class DriveRetriever : IDriveRetriever
{
    /// <summary>
    /// Matches exactly a letter, a colon and one backslash, such as C:\. UNC roots like
    /// \\server\share and a bare C: from a drive-relative path fail the match.
    /// </summary>
    [GeneratedRegex("^[A-Za-z]:[\\\\]{1}$")]
    private static partial Regex DriveRegex();

    public string GetAppDrive()
    {
        return GetDriveFromPath(AppPathHelper.EXECUTABLE_PATH);
    }

    /// <summary>
    /// Given a <c>path</c>, returns its root, throws exception if something got wrong.
    /// </summary>
    public string GetDriveFromPath(string path)
    {
        string root = Path.GetPathRoot(path);

        // A relative path such as folder\file has an empty root, so it throws here.
        if (string.IsNullOrEmpty(root))
        {
            throw new MissingDriveException();
        }

        if (!DriveRegex().IsMatch(root))
        {
            throw new InvalidDriveException();
        }

        return root;
    }

    public string GetDriveFileSystem(string drivePath)
    {
        var drive = new DriveInfo(drivePath);

        return drive.DriveFormat;
    }
}
