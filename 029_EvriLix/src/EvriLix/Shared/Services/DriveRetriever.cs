/*
 * Resolves the drive root that a path, or the running executable, sits on and reports that drive's
 * file system. Only a plain drive-letter root is accepted: a missing root or any other root shape
 * raises an exception instead of being returned.
 */
using System.IO;
using System.Text.RegularExpressions;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Core.Helpers;
using EvriLix.Shared.Data;

namespace EvriLix.Shared.Services;

internal partial class DriveRetriever : IDriveRetriever
{
    [GeneratedRegex(@"^[A-Za-z]:[\\]{1}$")]
    private static partial Regex DriveRegex();

    public string GetAppDrive()
    {
        return GetDriveFromPath(AppPathHelper.EXECUTABLE_PATH);
    }

    public string GetDriveFromPath(string path)
    {
        // For example, "C:\Apps\tool.exe" gives "C:\". A relative path gives an empty root and a
        // null path gives null, so both end up as MissingDriveException.
        var pathRoot = Path.GetPathRoot(path);

        if (string.IsNullOrEmpty(pathRoot))
        {
            throw new MissingDriveException();
        }

        // should look like C:\
        if (!DriveRegex().IsMatch(pathRoot))
        {
            // Roots such as a UNC share "\\server\share" or a bare "C:" fail the pattern and land
            // here.
            throw new InvalidDriveException();
        }

        return pathRoot;
    }

    public string GetDriveFileSystem(string drivePath)
    {
        return new DriveInfo(drivePath).DriveFormat;    // e.g. "NTFS"
    }
}
