/*
 * Input records for reconcile operations; the local variant makes FileId required, other fields
 * default empty.
 */
using EvriLix.Shared.Data;

namespace EvriLix.SyncEngine;

internal record ReconcileBaseInput : OperationInput
{
    public string? Reason = null;
    public bool IsDirectory = false;
    public FileIdentityV4? ParentIdentityHint = null;
}

internal record ReconcileFromLocalInput : ReconcileBaseInput
{
    public override required FileId? FileId { get; init; }
}
