/*
 * Loads trees and finds the node that a v3 FileIdentity migrated to; Count and
 * RalveRiaExtraEntries give counts.
 */
using EvriLix.Shared.Data;

namespace EvriLix.Shared.Contracts.Migration;

public interface IMigratedNodeLookupService
{
    int Count { get; }

    int RalveRiaExtraEntries { get; }

    Task LoadTrees(CancellationToken ct);

    Task<MigratedNodeLookup> FindMigratedNode(FileIdentity v3Identity, CancellationToken ct);
}
