/*
 * Reads the change journal of the sync root's drive from a given USN and yields the USN and file
 * id of each record that creates an entry directly under a given parent. GetCreatedFileIds returns
 * a lazy enumerable. The drive handle is opened only when it is enumerated, once per enumeration,
 * and released when that enumeration ends or is disposed.
 */
using System.Collections;
using EvriLix.FileSystem.ChangeJournal;
using EvriLix.Shared.Contracts.CloudFilter;
using EvriLix.Shared.Contracts.FileSystem;
using EvriLix.Shared.Data;
using static EvriLix.FileSystem.ChangeJournal.ChangeReason;

namespace EvriLix.FileSystem.Services;

internal class JournalFileIdLookup : IJournalFileIdLookup
{
    private readonly ISyncRootPathProvider _pathProvider;

    public JournalFileIdLookup(ISyncRootPathProvider pathProvider)
    {
        _pathProvider = pathProvider;
    }

    public IEnumerable<(Usn Usn, FileId FileId)> GetCreatedFileIds(Usn fromUsn, FileId parentFileId)
    {
        return new JournalFileIdLookupEnumerable(_pathProvider, fromUsn, parentFileId);
    }

    private class JournalFileIdLookupEnumerable : IEnumerable<(Usn Usn, FileId FileId)>
    {
        private readonly ISyncRootPathProvider _pathProvider;
        private readonly Usn _fromUsn;
        private readonly FileId _parentFileId;

        public JournalFileIdLookupEnumerable(ISyncRootPathProvider pathProvider, Usn fromUsn, FileId parentFileId)
        {
            _pathProvider = pathProvider;
            _fromUsn = fromUsn;
            _parentFileId = parentFileId;
        }

        public IEnumerator<(Usn Usn, FileId FileId)> GetEnumerator()
        {
            // The handle is held for the whole iteration and released when the caller finishes or
            // disposes the enumerator.
            using var syncRootDrive = _pathProvider.GetSyncRootDriveHandle();
            var changeJournal = new ChangeJournalAccess(syncRootDrive);
            // The reason mask is wider than the later filter needs. Records that are not version 2
            // or 3 are dropped by OfType.
            using var enumerator = changeJournal.GetEntries(
                _fromUsn,
                BasicInfoChange
                    | Close
                    | DataExtend
                    | DataOverwrite
                    | DataTruncation
                    | FileCreate
                    | FileDelete
                    | RenameNewName
                    | RenameOldName
                    | ReparsePointChange,
                false,
                TimeSpan.FromMinutes(1))
                .OfType<ChangeJournalEntryVersion2or3>()
                .GetEnumerator();

            while (enumerator.MoveNext())
            {
                // A record can carry several reasons at once, so HasFlag is used. Comparing the
                // parent reference matches direct children only, not deeper descendants.
                if (enumerator.Current.Reason.HasFlag(FileCreate) && (enumerator.Current.ParentReferenceNumber == _parentFileId))
                {
                    yield return new (enumerator.Current.UniqueSequenceNumber, enumerator.Current.ReferenceNumber);
                }
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            // The non-generic form delegates to the generic iterator, so both open the journal the
            // same way.
            return GetEnumerator();
        }
    }
}
