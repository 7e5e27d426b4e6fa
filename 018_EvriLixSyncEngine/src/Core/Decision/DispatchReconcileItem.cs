using EvriLix.Shared.Data;

namespace EvriLix.SyncEngine.Core.Decision;

/// <inheritdoc cref="DispatchedOperation"/>
/// <param name="FileId">The file identifier used by the platform layer to
/// locate the target entry.</param>
internal sealed record DispatchReconcileItem(FileId FileId) : DispatchedOperation();
