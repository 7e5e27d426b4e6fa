/*
 * Init-only record carrying two required root journal identifiers: user and shared.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace EvriLix.Shared.Data;

public record UnlockResult
{
    public required Guid UserRootJournalId { get; init; }

    public required Guid SharedRootJournalId { get; init; }
}
