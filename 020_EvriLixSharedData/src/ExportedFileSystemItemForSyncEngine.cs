/*
 * Plain settable data holders that describe one file system item for the sync engine, plus two
 * file identity shapes. Nothing here validates or links the values. Each type's ToString prints a
 * brace-wrapped summary of some of its fields.
 */
using EvriLix.Shared.Data;
namespace EvriLix.Shared.Data;

// NODE: names, e.g., FileInSyncState, are a bit misleading

public class ExportedFileSystemItemForSyncEngine
{
    public bool IsTracked { get; set; }

    public ExportedItemType Type { get; set; } // Should act as a DTO counterpart to FileType, except ExportedItemType.NotSet in place of FileType.None; for backwards compatibility

    public FilePinState? PinState { get; set; }

    public FileInSyncState? InSyncState { get; set; }

    /// <summary>
    /// These ids are non-nullable, so an unset one holds default(FileId), whose value is 0, unlike
    /// FileId.Default, whose value is 1.
    /// </summary>
    public FileId FakeFileId { get; set; }
    public FileId ActualFileId { get; set; }
    public FileId? SyncRootFileId { get; set; }

    public ExportedFileIdentityV4? FileIdentity { get; set; }

    public long? ModTime { get; set; }

    public byte[]? Checksum { get; set; }

    public bool IsSymLink { get; set; }
    public bool IsMountPoint { get; set; }

    public FileAttributesEx FileAttributes { get; set; }

    public string? Content { get; set; }

    public long? ContentLength { get; set; }

    public bool HasLocalNameOverlay { get; set; }

    /// <summary>
    /// Only five members appear here: IsTracked, Type, InSyncState, FileAttributes and
    /// FileIdentity. Pin state, the file ids, checksum, content and the link flags are left out.
    /// </summary>
    public override string ToString()
    {
        return $"{{IsTracked = {IsTracked}, Type = {Type}, InSyncState = {InSyncState}, Attributes = {FileAttributes}, Identity = {FileIdentity}}}";
    }
}

public class ExportedFileIdentity
{
    public Guid  Id      { get; set; }
    public Guid  LockerId { get; set; }
    public long ModTime { get; set; }

    public override string ToString()
    {
        return $"{{Id = {Id}, LockerId = {LockerId}, ModTime = {ModTime}}}";
    }
}

public class ExportedFileIdentityV4
{
    public Guid  NodeId                { get; set;}
    public Guid  JournalId             { get; set;}
    public long Sequence                { get; set;}
    public Guid  MountedRootJournalId  { get; set;}
    public long MountedRootSequence     { get; set;}

    public override string ToString()
    {
        // MountedRootJournalId is printed under the shorter label MountedRootId.
        return $"{{NodeId = {NodeId}, JournalId = {JournalId}, Sequence = {Sequence}, MountedRootId = {MountedRootJournalId}, MountedRootSequence = {MountedRootSequence}}}";
    }
}
