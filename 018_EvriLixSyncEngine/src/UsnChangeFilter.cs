using System.IO;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Data;

namespace EvriLix.SyncEngine
{
    internal static class UsnChangeFilter
    {
        /// <summary>
        /// Mask of the change flags that count as size-only; any flag outside it makes
        /// HasMeaningfulChanges return true.
        /// </summary>
        private const FileJournalChangeType SizeOnlyChanges = (FileJournalChangeType)0x60;

        // Returns true if the changes since fromUsn include anything besides the size-only
        // change flags, or if the journal history is incomplete. Returns false if changes
        // contain only size modifications, allowing the entry to be treated as not stale.
        internal static bool HasMeaningfulChanges(
            IJournalEntriesTracer journalTracer,
            FileId fileId,
            Usn fromUsn)
        {
            JournalChanges journalChanges = journalTracer.TraceChanges(fileId, fromUsn);

            // A missing journal or a gap in the traced entries cannot prove the changes were
            // size-only, so it is reported as meaningful.
            if (!journalChanges.HasAllEntries || !journalChanges.JournalStillExists)
            {
                return true;
            }

            // With no entries the combined mask stays zero, so the result is false.
            FileJournalChangeType combinedChanges = 0;
            foreach (JournalChange entry in journalChanges.Changes)
            {
                combinedChanges |= entry.Changes;
            }

            return (combinedChanges & ~SizeOnlyChanges) != 0;
        }

        internal static OperationResult? CheckStaleUsn(
            ISyncRootPathProvider pathProvider,
            IFileOperationWrapper fileOps,
            IJournalEntriesTracer journalTracer,
            FileId fileId,
            Usn expectedUsn)
        {
            // Opened with no access and sharing read, write and delete to inspect the file without
            // locking it.
            using var handle = pathProvider.OpenHandle(fileId, DesiredAccess.None,
                FileShare.ReadWrite | FileShare.Delete, retryIfSharingViolation: true);

            if (handle.IsInvalid)
            {
                return OperationResult.NoOp("File deleted before start");
            }

            var currentUsn = fileOps.GetUsn(handle);
            if (currentUsn.Usn != expectedUsn)
            {
                // USN changed — check if the change is size-only.
                if (!HasMeaningfulChanges(journalTracer, fileId, expectedUsn))
                {
                    return null; // Size-only change — treat as not stale
                }

                return OperationResult.RetryLater("Stale USN at start");
            }

            // Matching USN means nothing changed since the recorded position; null lets the caller
            // continue.
            return null;
        }
    }
}
