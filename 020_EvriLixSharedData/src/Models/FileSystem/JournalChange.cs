using System;
using EvriLix.Shared.Data.Enums.FileSystem;
using EvriLix.Shared.Data.Models.CloudFilter;

namespace EvriLix.Shared.Data.Models.FileSystem;

/// <summary>
/// Describes a change journald by the watched drive.
/// </summary>
public record JournalChange
{
    // Not a FileIdentity anymore because it gets cleaned up.
    public required FileId FileId;

    /// <summary>
    /// The three values below come from the same journal record, so keep them consistent when
    /// building a change by hand.
    /// </summary>
    public required FileJournalChangeType Changes;
    public required JournalChangeReason RawReason;
    public required FileAttributesEx Attributes;
    /// <summary>
    /// May name a parent that a later change in the same batch deletes or moves.
    /// </summary>
    public required FileId ParentId;
    public required DateTime Timestamp;
    // Not a FileIdentityInfo anymore to drop the dependency on CloudFilter
    // and because this could reference an item deleted by another change.
    public FileIdentityV4? ParentIdentityHint;
}
