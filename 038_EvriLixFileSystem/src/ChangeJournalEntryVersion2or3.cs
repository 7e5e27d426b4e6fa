/*
 * Converts a native version 2 or version 3 USN record into one managed entry. The record's fields
 * are cast to the library's own types: sequence number, timestamp, reason flags, source, security
 * id, attributes, and the file and parent references. Both constructors fill the same properties.
 */
using EvriLix.Shared;
using EvriLix.Shared.Data;
using Windows.Win32.System.Ioctl;
using FileAttributes = System.IO.FileAttributes;
using ChangeReason = EvriLix.Shared.Data.JournalChangeReason;

namespace EvriLix.FileSystem;

public sealed class ChangeJournalEntryVersion2or3 : ChangeJournalEntry
{
    public FileId ReferenceNumber { get; }
    public FileId ParentReferenceNumber { get; }

    internal ChangeJournalEntryVersion2or3(USN_RECORD_V2 entry) : base(entry.MajorVersion, entry.MinorVersion)
    {
        this.UniqueSequenceNumber = (Usn)entry.Usn;
        // The success flag is ignored, so if the conversion fails, TimeStamp takes whatever value
        // the out parameter was left with.
        SafeFileTime.TryFromFileTimeUtc(entry.TimeStamp, out var timeStamp);
        this.TimeStamp = timeStamp;
        this.Reason = (ChangeReason)entry.Reason;
        this.Source = (SourceInformation)entry.SourceInfo;
        this.SecurityId = entry.SecurityId;
        this.Attributes = (FileAttributes)entry.FileAttributes;
        // Version 2 records hold the file reference as a single integer, which is cast directly to
        // FileId.
        this.ReferenceNumber = (FileId)entry.FileReferenceNumber;
        this.ParentReferenceNumber = (FileId)entry.ParentFileReferenceNumber;
    }

    internal ChangeJournalEntryVersion2or3(USN_RECORD_V3 entry) : base(entry.MajorVersion, entry.MinorVersion)
    {
        this.UniqueSequenceNumber = (Usn)entry.Usn;
        SafeFileTime.TryFromFileTimeUtc(entry.TimeStamp, out var timeStamp);
        this.TimeStamp = timeStamp;
        this.Reason = (ChangeReason)entry.Reason;
        this.Source = (SourceInformation)entry.SourceInfo;
        this.SecurityId = entry.SecurityId;
        this.Attributes = (FileAttributes)entry.FileAttributes;
        // Version 3 records hold 128-bit file identifiers, so the identifier bytes are read as a
        // span and converted to FileId.
        this.ReferenceNumber = (FileId)entry.FileReferenceNumber.Identifier.AsReadOnlySpan();
        this.ParentReferenceNumber = (FileId)entry.ParentFileReferenceNumber.Identifier.AsReadOnlySpan();
    }

    public Usn UniqueSequenceNumber { get; }
    public DateTime TimeStamp { get; }
    public ChangeReason Reason { get; }
    public SourceInformation Source { get; }
    public uint SecurityId { get; }
    public FileAttributes Attributes { get; }

    public override string ToString()
    {
        return $"{this.ReferenceNumber} ({this.Reason})";
    }
}
