using System.Collections.Generic;
using EvriLix.Core.Extensions;
using EvriLix.Data.Enums;
using EvriLix.Data.Models.Cloud;
using EvriLix.SystemBase;

namespace EvriLix.FileIndex.Internal.Helpers {
    internal class TreePathHelper {
        /// <summary>
        /// This method reduces a provided list of files to the topmost directory paths.
        /// </summary>
        public static string[] CollateTreePathUpdates(RalveRiaFileInfo[] files) {
            // Holds at most one path per subtree; a new path that is an ancestor of a stored one
            // replaces it.
            var paths = new List<string>();

            // filter to folders only and extract paths
            foreach (var file in files) {
                // skip files, we need directories only
                if (file.Type != CloudItemType.Folder) {
                    continue;
                }

                // get parent path and check for empty cases
                var parentPath = IO.GetParentPath(file.Path);
                // Root-level folders have no parent path and add nothing.
                if (string.IsNullOrEmpty(parentPath)) {
                    continue;
                }

                // find existing path in list that is a parent of the added one
                var pathToRemove = FindParentPathInList(paths, parentPath);

                // check if the existing path is actually the parent path, as that is the path we need to return
                var isMatchingPath = pathToRemove != null && parentPath.EqualsIgnoringCaseInvariantCulture(pathToRemove);

                // and remove it if the path to remove is not equal to the existing one
                if (pathToRemove != null && !isMatchingPath) {
                    // The stored path sits below the new parent, so the broader parent takes its
                    // place.
                    paths.Remove(pathToRemove);
                }
                
                // only add a new path unless the existing one equals it
                if (!isMatchingPath) {
                    // Removes at most one descendant per call; other stored descendants of the
                    // same parent can stay in the list.
                    paths.Add(parentPath);
                }
            }

            // finally return the created list as an array
            return paths.ToArray();
        }

        /// <summary>
        /// This method iterates the paths list and returns the first path that is found to be a parent of the provided path to check.
        /// One of the <paramref name="paths"/> needs to be a parent of <paramref name="path"/> to be found.
        /// </summary>
        /// <param name="paths">List of paths to iterate through and compare against the provided value.</param>
        /// <param name="path">Path to check.</param>
        /// <returns>The found path from the list or <c>null</c> if such is not found.</returns>
        public static string FindParentPathInList(List<string> paths, string path) {
            // to make sure that "somethingelse" won't be considered as parent of "something"
            var patternToMatch = path + '\\';

            // Appending '\\' to both sides makes "a\\b" match "a" but not "ab", and an equal path
            // also matches.
            foreach (var p in paths) {
                if (patternToMatch.StartsWithNoCase(p + '\\')) {
                    return p;
                }
            }

            return null;
        }
    }
}
