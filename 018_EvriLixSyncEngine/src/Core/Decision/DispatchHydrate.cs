using EvriLix.Shared.Data;
using EvriLix.Shared.Data.Models.V4;

namespace EvriLix.SyncEngine.Core.Decision;

/// <inheritdoc cref="DispatchedOperation"/>
/// <param name="FileId">The identifier of the file to hydrate.</param>
/// <param name="NodeId">Node's ID</param>
/// <param name="Reference">Node's cloud identifier</param>
internal sealed record DispatchHydrate(FileId FileId, Guid NodeId, NodeReference Reference)
    : DispatchedOperation();
