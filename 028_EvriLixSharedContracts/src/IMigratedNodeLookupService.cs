/*
 * Loads trees and finds the migrated node for a v3 identity, exposing entry counts.
 */
using System.Diagnostics.CodeAnalysis;
using EvriLix.Shared.Data;

namespace EvriLix.Shared.Contracts;

public interface IMigratedNodeLookupService
{
    int Count { get; }
    int RalveRiaExtraEntries { get; }
    Task LoadTrees(CancellationToken ct);
    Task<MigratedNodeLookup> FindMigratedNode(FileIdentity v3Identity, CancellationToken ct);
}
