/*
 * Normalizes and tests file system paths: it strips a root folder from a path or adds one, and
 * checks whether a path lies in a folder.
 */
using EvriLix.SystemBase;
using System.IO;
using System.Linq;

namespace EvriLix.Core.Extensions
{
    // ReSharper disable once InconsistentNaming
    public static partial class PathExtensions
    {
        public static string ReplaceRootPath(this string path, string rootPath)
        {
            if (string.IsNullOrWhiteSpace(path) || string.IsNullOrWhiteSpace(rootPath))
            {
                return path;
            }

            // Eliminate root path that exists in the first level path
            string newPath = path.Replace(rootPath, string.Empty);

            // Replace removes every occurrence of rootPath, not just a leading one, and one
            // leading separator left behind is then dropped.
            return newPath.StartsWith(Path.DirectorySeparatorChar.ToString()) ? newPath.Substring(1) : newPath;
        }

        public static string AddRoot(this string path, string rootPath)
        {
            if (path == null || string.IsNullOrWhiteSpace(rootPath))
            {
                return path;
            }

            // Alternate separators are turned into the platform separator before the paths are
            // combined.
            return IO.PathCombine(rootPath, path.FixPathSeparators());
        }

        public static string FixPathSeparators(this string path)
        {
            return path.Replace(Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar);
        }
        
        public static bool IsInFolder(this string path, string folderPath)
        {
            if (string.IsNullOrEmpty(path) || string.IsNullOrEmpty(folderPath))
            {
                return false;
            }

            if (path == folderPath)
            {
                return true;
            }

            if (folderPath.Last() != Path.DirectorySeparatorChar)
            {
                // The trailing separator stops a sibling folder that shares the prefix, such as
                // Data2 for Data, from matching.
                folderPath += Path.DirectorySeparatorChar;
            }

            // The match is case-sensitive.
            return path.StartsWith(folderPath);
        }
    }
}
