/*
 * Converts a native version 4 USN record into a managed entry. Version 4 records describe ranges
 * of a file that changed. They carry no timestamp, attributes or security id, so only the
 * references, sequence number, reason, source and extent data are kept.
 */
using EvriLix.Shared.Data;
using Windows.Win32.System.Ioctl;
using ChangeReason = EvriLix.Shared.Data.JournalChangeReason;

namespace EvriLix.FileSystem;

public sealed class ChangeJournalEntryVersion4 : ChangeJournalEntry
{
    internal ChangeJournalEntryVersion4(USN_RECORD_V4 nativeEntry, ChangeJournalEntryExtent[] extents) : base(
        nativeEntry.Header.MajorVersion, nativeEntry.Header.MinorVersion)
    {
        this.ReferenceNumber = (FileId)nativeEntry.FileReferenceNumber.Identifier.AsReadOnlySpan();
        this.ParentReferenceNumber = (FileId)nativeEntry.ParentFileReferenceNumber.Identifier.AsReadOnlySpan();
        this.UniqueSequenceNumber = (Usn)nativeEntry.Usn;
        this.Reason = (ChangeReason)nativeEntry.Reason;
        this.Source = (SourceInformation)nativeEntry.SourceInfo;
        // This is the count of extents the native record reports as remaining beyond this record.
        // It is kept separately from the extents the caller already read and passed in.
        this.RemainingExtents = nativeEntry.RemainingExtents;
        // The caller's array is kept as given and exposed read-only through Extents.
        this.Extents = extents;
    }

    public FileId ReferenceNumber { get; }
    public FileId ParentReferenceNumber { get; }
    public Usn UniqueSequenceNumber { get; }
    public ChangeReason Reason { get; }
    public SourceInformation Source { get; }
    public uint RemainingExtents { get; }
    public IReadOnlyList<ChangeJournalEntryExtent> Extents { get; }
}
