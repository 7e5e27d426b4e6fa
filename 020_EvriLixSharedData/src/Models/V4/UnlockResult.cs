/*
 * Returns two journal ids, one for the user root and one for the shared root.
 */
using System.Diagnostics.CodeAnalysis;

namespace EvriLix.Shared.Data.Models.V4;

public record UnlockResult
{
    public required Guid UserRootJournalId { get; init; }
    public required Guid SharedRootJournalId { get; init; }
}
