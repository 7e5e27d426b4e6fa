/*
 * Finds files created directly under a given parent by reading the volume change journal from a
 * starting USN. GetCreatedFileIds only wraps its arguments in an enumerable. The drive handle is
 * opened and the journal read each time that enumerable is enumerated, and the handle is released
 * when the enumeration ends or is disposed. Each match comes back as the record's USN paired with
 * the created file's ID.
 */
using System.Collections;
using System.ComponentModel;
using Microsoft.Extensions.Logging;
using Windows.Win32.Foundation;
using EvriLix.Shared;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Data;
using ChangeReason = EvriLix.Shared.Data.JournalChangeReason;

namespace EvriLix.FileSystem;

internal class JournalFileIdLookup : IJournalFileIdLookup
{
    private readonly ISyncRootPathProvider _pathProvider;
    private readonly ILogger<JournalFileIdLookup> _logger;

    public JournalFileIdLookup(ISyncRootPathProvider pathProvider, ILogger<JournalFileIdLookup> logger)
    {
        _pathProvider = pathProvider;
        _logger = logger;
    }

    /// <summary>
    /// Deferred: no handle is opened and no range check runs until the result is enumerated, and
    /// enumerating it twice reads the journal twice.
    /// </summary>
    public IEnumerable<(Usn, FileId)> GetCreatedFileIds(Usn fromUsn, FileId parentFileId)
    {
        return new JournalFileIdLookupEnumerable(_pathProvider, _logger, fromUsn, parentFileId);
    }

    private class JournalFileIdLookupEnumerable : IEnumerable<(Usn, FileId)>
    {
        private readonly ISyncRootPathProvider _pathProvider;
        private readonly ILogger _logger;
        private readonly Usn _fromUsn;
        private readonly FileId _parentFileId;

        public JournalFileIdLookupEnumerable(ISyncRootPathProvider pathProvider, ILogger logger, Usn fromUsn, FileId parentFileId)
        {
            _pathProvider = pathProvider;
            _logger = logger;
            _fromUsn = fromUsn;
            _parentFileId = parentFileId;
        }

        public IEnumerator<(Usn, FileId)> GetEnumerator()
        {
            using var driveHandle = _pathProvider.GetSyncRootDriveHandle();
            var journal = new ChangeJournalAccess(driveHandle);

            var journalData = journal.Data;
            // A start before FirstUSN or after MaximumUSN cannot be read, so the sequence ends
            // empty with a warning rather than an exception.
            if (_fromUsn < journalData.FirstUSN || _fromUsn > journalData.MaximumUSN)
            {
                _logger.LogWarning(
                    "Journal FileId lookup cannot start at USN {FromUsn}; the journal covers {FirstUsn} to {MaximumUsn}",
                    _fromUsn,
                    journalData.FirstUSN,
                    journalData.MaximumUSN);
                yield break;
            }

            // The mask requests many change kinds, but only entries carrying FileCreate are
            // yielded below.
            var entries = journal.GetEntries(
                _fromUsn,
                ChangeReason.FileCreate | ChangeReason.BasicInfoChange | ChangeReason.Close | ChangeReason.DataExtend |
                ChangeReason.DataOverwrite | ChangeReason.DataTruncation | ChangeReason.FileDelete |
                ChangeReason.RenameNewName | ChangeReason.RenameOldName | ChangeReason.ReparsePointChange,
                false,
                TimeSpan.FromMinutes(1));

            // MoveNext is called by hand because C# forbids yield return inside a try block that
            // has a catch clause, so only the step that can fail sits in the try.
            using var entriesEnumerator = entries.GetEnumerator();
            while (true)
            {
                // If the journal is trimmed past the read position mid-walk, the sequence ends
                // after the items already yielded; any other exception propagates to the caller.
                try
                {
                    if (!entriesEnumerator.MoveNext())
                    {
                        break;
                    }
                }
                catch (Win32Exception e) when (e.NativeErrorCode.IsWin32Error(WIN32_ERROR.ERROR_JOURNAL_ENTRY_DELETED))
                {
                    _logger.LogWarning(e, "Journal FileId lookup stopped: the journal was trimmed past USN {FromUsn} during the walk", _fromUsn);
                    break;
                }

                // Records of other versions are ignored, as are records whose reason lacks
                // FileCreate or whose parent differs from the requested one.
                if (entriesEnumerator.Current is ChangeJournalEntryVersion2or3 entry && entry.Reason.HasFlag(ChangeReason.FileCreate))
                {
                    if (entry.ParentReferenceNumber == _parentFileId)
                    {
                        yield return (entry.UniqueSequenceNumber, entry.ReferenceNumber);
                    }
                }
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
