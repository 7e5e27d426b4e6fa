/*
 * Classifies paths for locker handling. It tests whether a path is a locker folder, lies inside
 * one or holds one below it, whether it is a system location or a file the sync should skip, and
 * whether names and combined paths fit length limits. A locker is a path with a .locker suffix and
 * an encrypted subfolder. The ancestor walk reuses that test, while the subtree search matches by
 * name alone.
 */
using EvriLix.Core.Functional;
using EvriLix.Data.Defaults;
using EvriLix.Data.Lockers;
using EvriLix.SystemBase;
using System;
using System.Linq;
using System.Threading;
using ZetaLongPaths;
using ZetaLongPaths.Native;

namespace EvriLix.Core.Extensions
{
    // ReSharper disable once InconsistentNaming
    public static partial class PathExtensions
    {
        /// <summary>
        /// Length of a GUID string in its hyphenated form, used in the cloud path estimate.
        /// </summary>
        private const int GUID_LENGTH = 36;
        private const int THREE_SEPARATOR_LENGTH = 3;

        public static bool IsInLocker(this string path)
        {
            var dir = IO.DirectoryInfo(path);

            // The walk starts at the path itself and climbs through parents until none is left, so
            // a path that is itself a locker also counts.
            while (!string.IsNullOrWhiteSpace(dir?.FullName))
            {
                if (dir.OriginalPath.IsLocker())
                {
                    return true;
                }

                dir = dir.Parent;
            }

            return false;
        }

        public static bool IsOrIsInsideOrContainsLocker(this string path)
        {
            // Because the checks short-circuit, the recursive subtree search runs last and only
            // when the first two checks fail.
            return path.IsLocker() || path.IsInLocker() || path.ContainsLocker();
        }

        public static bool ContainsLocker(this string path)
        {
            // Searches the whole subtree by name alone, without checking for the encrypted
            // subfolder, and a null result counts as no match.
            ZlpFileInfo[] fileLockers = IO.GetFiles(path, "*.locker", System.IO.SearchOption.AllDirectories);

            if (fileLockers?.Length > 0)
            {
                return true;
            }

            ZlpDirectoryInfo[] dirLockers =
                IO.GetDirectories(path, "*.locker", System.IO.SearchOption.AllDirectories);

            return dirLockers?.Length > 0;
        }

        public static bool IsLocker(this string path)
        {
            // Both conditions are needed, so a folder named x.locker that has no encrypted
            // subfolder is not a locker.
            return path.EndsWith(".locker", StringComparison.InvariantCultureIgnoreCase)
                && IO.DirectoryExists(IO.PathCombine(path, "encrypted"));
        }

        public static bool IsSystemDirectory(this string containerPath)
        {
            // The system drive is matched with and without its trailing separator, and the Windows
            // folder prefix also matches paths beneath it.
            return containerPath.StartsWithNoCase(PathConstants.WindowsDirectoryPath)
                   || containerPath.EqualsIgnoringCase(PathConstants.SystemDrivePath)
                   || containerPath.EqualsIgnoringCase(PathConstants.SystemDrivePath.Trim(System.IO.Path.DirectorySeparatorChar))
                   || containerPath.EqualsIgnoringCase(PathConstants.DefaultRecycleBinPath);
        }

        public static bool IsSyncFile(this string path)
        {
            string fileName = IO.GetFileName(path);
            string fileExtension = IO.GetExtension(fileName);

            // A path counts as a sync file when its name starts with any ignored name prefix or
            // its extension starts with any ignored extension prefix.
            foreach (string prefix in Constants.IGNORE_FILENAMES_BEGIN)
            {
                if (fileName.StartsWithNoCase(prefix))
                {
                    return true;
                }
            }

            foreach (string prefix in Constants.IGNORE_EXTENSIONS_BEGIN)
            {
                if (fileExtension.StartsWithNoCase(prefix))
                {
                    return true;
                }
            }

            return false;
        }

        public static bool IsTemporaryFile(this string path)
        {
            string fileName = IO.GetFileName(path);

            return Constants.TEMPORARY_FILENAMES_BEGIN.Any(b => fileName.StartsWithNoCase(b));
        }

        public static bool HasWritePermissionOnDir(this string path)
        {
            try
            {
                // Ten characters drawn from 36 letters and digits make a clash with an existing
                // folder unlikely.
                string tempDirName = IO.PathCombine(path, GetRandomString(10));

                IO.CreateDirectory(tempDirName);

                // Removing the probe folder is handed to TaskRunner.Run, and the result depends
                // only on the folder having been created.
                Functional.TaskRunner.Run(IO.DeleteDirectory,
                     tempDirName,
                     false,
                     CancellationToken.None);

                return true;
            }
            catch (System.Exception)
            {
                // Any failure, not only denied access, reports that there is no write permission.
                return false;
            }
        }

        // Storage requires shorter file names
        public static bool LockerVolumesPathLengthValid(this string name)
        {
            // The limit is strict, so a combined path of 239 characters passes and one of 240
            // fails.
            string path = IO.PathCombine(PathConstants.LockerVolumesPath, name);

            return path.Length < 240;
        }

        public static bool IsLockerNameLengthWithinLimits(this string name)
        {
            return name.Length <= 100;
        }
        public static bool IsFileNameLengthWithinLimits(this string name)
        {
            return name.Length <= 254;
        }
        public static bool IsFolderNameLengthWithinLimits(this string name)
        {
            return name.Length <= 248;
        }

        public static bool LockerPathLengthValid(this string lockerPath) => lockerPath.Length < 260;

        public static bool LockerPathLengthValid(this string name, string path)
        {
            string lockerPath = IO.PathCombine(path, name);

            return lockerPath.Length < 260;
        }
        public static int GetLockerPathExcessLength(this string lockerName)
        {
            // Estimates the cloud path length from the default cloud folder, the locker name, a
            // GUID, three separators and a fixed 7. A negative result means both paths are under
            // their limits.
            int cloudPathLength = PathConstants.DefaultCloudLockerPath.Length + 7 + lockerName.Length +
                  GUID_LENGTH + THREE_SEPARATOR_LENGTH;

            string lockerPath = IO.PathCombine(PathConstants.LockerVolumesPath, lockerName);
            int lockerPathLength = lockerPath.Length;

            // A positive result is how many characters to cut to meet both limits; e.g. cloudPathLength = 270
            // and lockerPathLength = 230 gives 10.
            return Math.Max(cloudPathLength - 260, lockerPathLength - 240);
        }

        public static string GetRandomString(int length)
        {
            var random = new Random();
            return new string(Enumerable.Repeat("ABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789", length)
                      .Select(s => s[random.Next(s.Length)])
                      .ToArray());
        }
    }
}
