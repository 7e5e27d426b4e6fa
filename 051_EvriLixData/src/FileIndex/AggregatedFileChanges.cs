/*
 * Groups file changes by kind: added, changed and deleted paths, with renames and moves as
 * from-and-to pairs.
 */
using EvriLix.Data.Extensions;

namespace EvriLix.Data.FileIndex
{
    public class AggregatedFileChanges
    {
        /// <summary>
        /// Each array starts empty rather than null, so readers can loop over it without a null
        /// check unless a setter assigns null.
        /// </summary>
        public string[] Added { get; set; } = System.Array.Empty<string>();
        public string[] Changed { get; set; } = System.Array.Empty<string>();
        public string[] Deleted { get; set; } = System.Array.Empty<string>();
        public FilePathChanges[] Renamed { get; set; } = System.Array.Empty<FilePathChanges>();
        public FilePathChanges[] Moved { get; set; } = System.Array.Empty<FilePathChanges>();
    }

    /// <summary>
    /// A struct, so it is copied by value; From and To hold the old and new paths.
    /// </summary>
    public struct FilePathChanges
    {
        public string From { get; set; }
        public string To { get; set; }
    }
}
