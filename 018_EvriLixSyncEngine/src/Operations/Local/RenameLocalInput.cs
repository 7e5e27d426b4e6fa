/*
 * Input for a local rename: the path the item should end up at.
 */
namespace EvriLix.SyncEngine.Operations.Local;

internal record RenameLocalInput : Core.Operations.LocalOperationInput
{
    public required string TargetPath { get; set; }

    public override string ToString() => TargetPath;
}
