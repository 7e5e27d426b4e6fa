/*
 * Returns the journal id produced when a link share is unlocked.
 */
using System.Diagnostics.CodeAnalysis;

namespace EvriLix.Shared.Data.Models.V4;

public record LinkshareUnlockResult
{
    [SetsRequiredMembers]
    protected LinkshareUnlockResult(LinkshareUnlockResult original)
    {
        JournalId = original.JournalId;
    }

    public LinkshareUnlockResult()
    {
    }

    /// <summary>
    /// Being a mutable public field, it can be changed after construction even though it is
    /// required.
    /// </summary>
    public required Guid JournalId;
}
