using EvriLix.Data.FileIndex;

namespace EvriLix.FileIndex.Services.Abstract
{
    /// <summary>
    /// Service used to filter files within an IndexFile collection based on given criteria.
    /// </summary>
    public interface IFileIndexFilter
    {
        /// <summary>
        /// Combines the path filter and the file name filter. The path filter works on the file or
        /// on a raw path string.
        /// </summary>
        bool MatchesDesiredFilter(
            IndexFile file, string pathWithinLockerFilter, string fileNameFilter);

        bool MatchesPathFilter(IndexFile file, string pathWithinLockerFilter);

        bool MatchesPathFilter(string itemPath, string pathWithinLockerFilter);
    }
}
