/*
 * Names the journal node to reconcile and whether to recurse; it prints as the node's name.
 */
using EvriLix.Shared.Data;
using EvriLix.Shared.Data.Models.V4;

namespace EvriLix.SyncEngine.Operations.Local;

internal record ReconcileFromRemoteInput : ReconcileBaseInput
{
    public required Node Node { get; set; }
    public required bool Recurse { get; set; }

    public override string ToString()
    {
        return Node.Name;
    }
}
