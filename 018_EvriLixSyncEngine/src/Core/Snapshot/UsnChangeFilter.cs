/*
 * Decides whether a file has changed in a way that matters since a known USN, so an operation can
 * bail out or retry. CheckStaleUsn compares the file's current USN with the expected one and only
 * when they differ asks HasMeaningfulChanges to trace the journal.
 */
using EvriLix.Shared.Contracts.CloudFilter;
using EvriLix.Shared.Contracts.FileSystem;
using EvriLix.Shared.Contracts.Wrappers.IO;
using EvriLix.Shared.Data;
using EvriLix.SyncEngine.Core.Operations;

namespace EvriLix.SyncEngine.Core.Snapshot;

internal static class UsnChangeFilter
{
    internal static bool HasMeaningfulChanges(IJournalEntriesTracer journalTracer, FileId fileId, Usn fromUsn)
    {
        var journalChanges = journalTracer.TraceChanges(fileId, fromUsn);
        var compositeChange = (FileJournalChangeType)0;
        foreach (var journalChange in journalChanges.Changes)
        {
            // All journal records since fromUsn are OR-ed into one set of flags; with no records
            // the result stays zero and the method returns false.
            compositeChange |= journalChange.Changes;
        }

        // Mask `BasicInfoChange`: `the system change processor sets this flag based on all of the bits other than the
        // BasicInfoChange bit, which is the reason that this bit is ignored.`
        // https://learn.microsoft.com/en-us/windows/win32/api/winioctl/ns-winioctl-read_usn_journal_data_v1
        return ((int)compositeChange & ~0x60) != 0;
    }

    /// <summary>
    /// Opens the file, reads its current USN, and checks whether the `expectedUsn` is still current. If not, scans the
    /// USN journal for meaningful (non-metadata) changes. Returns a non-null <see cref="OperationResult"/> when the
    /// caller should bail out, `null` when the operation can proceed.
    /// </summary>
    internal static OperationResult? CheckStaleUsn(
        ISyncRootPathProvider pathProvider,
        IFileOperationWrapper fileOps,
        IJournalEntriesTracer journalTracer,
        FileId fileId,
        Usn expectedUsn)
    {
        using var handle = pathProvider.OpenHandle(
            fileId,
            0,
            FileShare.Read | FileShare.Write | FileShare.Delete,
            true,
            false,
            false,
            false);

        // An invalid handle means the file could not be opened by its id, and this is reported as
        // a no-op because the file is gone.
        if (handle.IsInvalid)
        {
            return OperationResult.NoOp("File deleted before start");
        }

        var currentUsn = (Usn)fileOps.GetUsn(handle).Usn;
        // A USN that moved only through masked changes still lets the operation proceed.
        if (currentUsn != expectedUsn && HasMeaningfulChanges(journalTracer, fileId, expectedUsn))
        {
            return OperationResult.RetryLater("Stale USN at start");
        }

        return null;
    }
}
