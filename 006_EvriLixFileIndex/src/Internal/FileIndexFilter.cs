/*
 * Decides whether an index entry belongs in a folder listing by testing its relative path twice.
 * The path test passes only when the entry's parent path equals the filter, ignoring case, so
 * deeper descendants are excluded. The name test passes when the filter occurs anywhere in the
 * file name. Both tests must pass, and a null filter passes its test.
 */
using EvriLix.FileIndex.Services.Abstract;
using EvriLix.Data.FileIndex;
using System;
using static EvriLix.SystemBase.IO;

namespace EvriLix.FileIndex.Internal
{
    internal class FileIndexFilter : IFileIndexFilter
    {
        public bool MatchesDesiredFilter(IndexFile file, string pathWithinLockerFilter, string fileNameFilter)
        {
            bool matchesPathFilter = MatchesPathFilter(file, pathWithinLockerFilter);
            bool matchesFileNameFilter = MatchesFileNameFilter(file, fileNameFilter);
            return matchesPathFilter && matchesFileNameFilter;
        }

        public bool MatchesPathFilter(IndexFile file, string pathWithinLockerFilter)
        {
            return MatchesPathFilter(file.RelativePath, pathWithinLockerFilter);
        }

        public bool MatchesPathFilter(string itemPath, string pathWithinLockerFilter)
        {
            string itemParentPath = GetParentPath(itemPath);
            return FilterIsEmpty(pathWithinLockerFilter) || itemParentPath.Equals(pathWithinLockerFilter, StringComparison.CurrentCultureIgnoreCase);
        }

        private static bool MatchesFileNameFilter(IndexFile file, string fileNameFilter)
        {
            string itemName = GetFileName(file.RelativePath);
            return FilterIsEmpty(fileNameFilter) || itemName.IndexOf(fileNameFilter, StringComparison.CurrentCultureIgnoreCase) >= 0;
        }

        private static bool FilterIsEmpty(string filter)
        {
            // Only null turns a filter off, so an empty string is still compared like any other
            // filter value.
            return filter == null;
        }
    }
}
