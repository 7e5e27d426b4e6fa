using EvriLix.Shared.Data;
using EvriLix.Shared.Data.Models.V4;

namespace EvriLix.SyncEngine.Core.Decision;

/// <inheritdoc cref="DispatchedOperation"/>
/// <param name="Node">Node describe how to update the directory content.</param>
/// <param name="FileId">The file identifier used by the platform layer to
/// locate the target entry.</param>
/// <param name="RefreshChildrenIdentity">When <see langword="true"/> and
/// <paramref name="Node"/> has <see cref="NodeAction.UpdateContent"/>,
/// triggers a recursive identity refresh of all child entries.</param>
internal sealed record DispatchReconcileDirectory(Node Node, FileId FileId,
    bool RefreshChildrenIdentity = false) : DispatchedOperation();
