using EvriLix.Data.FileIndex;

namespace EvriLix.FileIndex.Internal.Extensions {
    /// <summary>
    ///     Contains extension methods used for <see cref="AggregatedFileChanges" />.
    /// </summary>
    internal static class AggregatedFileChangesExtensions {
        /// <summary>
        ///     Evaluates if whether all arrays are empty.
        /// </summary>
        /// <param name="aggregatedFileChanges">The <see cref="AggregatedFileChanges"/> object to check.</param>
        /// <returns>True if all arrays are empty, false otherwise.</returns>
        public static bool IsEmpty(this AggregatedFileChanges aggregatedFileChanges)
            => aggregatedFileChanges.Added.Length == 0 &&
                aggregatedFileChanges.Changed.Length == 0 &&
                aggregatedFileChanges.Deleted.Length == 0 &&
                aggregatedFileChanges.Moved.Length == 0 &&
                aggregatedFileChanges.Renamed.Length == 0;
    }
}
