/*
 * Declares how snapshot results are built from a local journal change or a remote node, both
 * asynchronous and cancellable.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using EvriLix.Shared.Data;
using EvriLix.Shared.Data.Models.V4;
using EvriLix.SyncEngine.Core.Decision;

namespace EvriLix.SyncEngine.Contracts;

internal interface ISnapshotBuilder
{
    Task<SnapshotResult>              BuildFromLocalAsync(JournalChange change, CancellationToken ct);
    Task<SnapshotResult>              BuildFromRemoteAsync(Node node, CancellationToken ct);
    /// <summary>
    /// Unlike the two build methods, this takes no cancellation token.
    /// </summary>
    Task<IReadOnlyList<Node>>         ResolveMarkedNodesAsync(FileId fileId, FileId parentFileId);
}
