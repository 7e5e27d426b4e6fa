/*
 * Describes one journal change for a file, and a batch of changes with two status flags. Every
 * field is public and required except the optional parent identity hint.
 */
namespace EvriLix.Shared.Data;

public record JournalChange
{
    public required FileId FileId;
    public required FileJournalChangeType Changes;
    public required JournalChangeReason RawReason;
    public required FileAttributesEx Attributes;
    public required FileId ParentId;
    public required DateTime Timestamp;
    public FileIdentityV4? ParentIdentityHint;
}

public record JournalChanges
{
    public required JournalChange[] Changes;
    public required bool JournalStillExists;
    public required bool HasAllEntries;
}
