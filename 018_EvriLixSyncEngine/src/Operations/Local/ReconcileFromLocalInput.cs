/*
 * Defines the inputs that reconcile operations receive; the local variant must be created with a
 * file id.
 */
using EvriLix.Shared.Data;

namespace EvriLix.SyncEngine.Operations.Local;

internal record ReconcileBaseInput : Core.Operations.OperationInput
{
    public string? Reason { get; set; }
    public bool IsDirectory { get; set; }

    /// <summary>
    /// Captured parent identity.
    /// </summary>
    public FileIdentityV4? ParentIdentityHint { get; set; }
}

internal record ReconcileFromLocalInput : ReconcileBaseInput
{
    /// <summary>
    /// This is required at construction but still nullable, and GetSnapshot skips when it is null.
    /// </summary>
    public override required FileId? FileId { get; init; }
}
