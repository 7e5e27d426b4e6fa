/*
 * Reports the journal records for one file that are newer than a given sequence number, turning
 * each into a JournalChange. The tracer keeps a floor set by ForgetChanges and the journal id last
 * seen. Together these let a later trace skip records that were already discarded and notice when
 * the journal was replaced. A file moved into the trash bin is reported as deleted.
 */
using Microsoft.Extensions.Logging;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Data;
using Windows.Win32;
using Windows.Win32.Foundation;
using Windows.Win32.System.Ioctl;
using Windows.Win32.System.IO;
using FileAttributes = System.IO.FileAttributes;
using ChangeReason = EvriLix.Shared.Data.JournalChangeReason;

namespace EvriLix.FileSystem;

public class JournalEntriesTracer : IJournalEntriesTracer, EvriLix.Shared.Contracts.FileSystem.IJournalEntriesTracer
{
    private readonly ISyncRootPathProvider _pathProvider;
    /// <summary>
    /// This is a lower bound on where reading starts. ForgetChanges sets it, and it stays at its
    /// default until then.
    /// </summary>
    private Usn _minUsn;
    /// <summary>
    /// This is the journal id from the previous call. It is null before the first call, so the
    /// first trace never reports the journal as deleted.
    /// </summary>
    private ulong? _journalId;

    public JournalEntriesTracer(ISyncRootPathProvider pathProvider)
    {
        this._pathProvider = pathProvider;
    }

    public JournalChanges TraceChanges(FileId fileId, Usn usn)
    {
        using var drive = _pathProvider.GetSyncRootDriveHandle();
        var journalAccess = new ChangeJournalAccess(drive);
        var lastUsn = usn;
        var currentJournalId = journalAccess.Data.ID;
        // A different id means the journal was recreated since the last call, so earlier sequence
        // numbers no longer apply.
        var journalDeleted = _journalId is { } id && id != currentJournalId;
        _journalId = currentJournalId;
        var hasAllEntries = true;
        // Records older than FirstUSN are already gone from the journal. Reading therefore starts
        // at FirstUSN, and the result says that some entries may be missing.
        if (journalAccess.Data.FirstUSN > lastUsn)
        {
            hasAllEntries = false;
            lastUsn = journalAccess.Data.FirstUSN;
        }

        // Reading never starts below the floor from ForgetChanges, even if the caller asks for an
        // older sequence number.
        lastUsn = (Usn)Math.Max(lastUsn.Value, _minUsn.Value);
        var trashBinFileId = _pathProvider.GetTrashBinFileId();
        var changes = journalAccess.GetEntries(
                lastUsn,
                ChangeReason.BasicInfoChange | ChangeReason.Close | ChangeReason.DataExtend |
                ChangeReason.DataOverwrite | ChangeReason.DataTruncation | ChangeReason.FileCreate |
                ChangeReason.FileDelete | ChangeReason.RenameNewName | ChangeReason.RenameOldName |
                ChangeReason.ReparsePointChange,
                true,
                TimeSpan.FromMinutes(1))
            .OfType<ChangeJournalEntryVersion2or3>()
            .Where(e => e.UniqueSequenceNumber > usn)
            .Where(e => e.ReferenceNumber == fileId)
            .Select(e =>
            {
                var changesType = ChangeJournalHelpers.MapChangesEnum(e.Reason);
                // If the file was moved to the trash bin, we need to mark it as deleted.
                if (trashBinFileId != default &&
                    e.Reason.HasFlag(ChangeReason.RenameNewName) &&
                    e.ParentReferenceNumber == trashBinFileId)
                {
                    changesType |= FileJournalChangeType.Deleted;
                }

                return new JournalChange()
                {
                    FileId = e.ReferenceNumber,
                    Changes = changesType,
                    RawReason = e.Reason,
                    Attributes = (FileAttributesEx)e.Attributes,
                    ParentId = e.ParentReferenceNumber,
                    Timestamp = e.TimeStamp,
                };
            });
        // ToArray runs the lazy query at this point, while the drive handle from the using
        // declaration is still open.
        return new JournalChanges()
        {
            Changes = changes.ToArray(),
            JournalStillExists = !journalDeleted,
            HasAllEntries = hasAllEntries,
        };
    }

    /// <summary>
    /// Sets the floor to the journal's next sequence number, so later traces ignore every record
    /// that exists now. It also records the current id, so a later trace can tell if the journal is
    /// replaced.
    /// </summary>
    public void ForgetChanges()
    {
        using var drive = _pathProvider.GetSyncRootDriveHandle();
        var journalAccess = new ChangeJournalAccess(drive);
        _minUsn = journalAccess.Data.NextUSN;
        _journalId = journalAccess.Data.ID;
    }
}
