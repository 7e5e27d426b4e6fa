using EvriLix.Data.FileIndex;

namespace EvriLix.FileIndex.Internal.Extensions {
    /// <summary>
    ///     Contains extension methods used for <see cref="LockerFileChanges" />.
    /// </summary>
    internal static class LockerFileChangesExtensions {
        /// <summary>
        ///     Evaluates if the <see cref="LockerFileChanges" /> instance is empty.
        /// </summary>
        /// <param name="lockerFileChanges">The <see cref="LockerFileChanges" /> instance to evaluate.</param>
        /// <returns>true if the <see cref="LockerFileChanges" /> is empty, false otherwise.</returns>
        public static bool IsEmpty(this LockerFileChanges lockerFileChanges)
            => lockerFileChanges.AddedFiles.Length == 0 &&
                lockerFileChanges.UpdatedFiles.Length == 0 &&
                lockerFileChanges.RemovedFiles.Length == 0;
    }
}
