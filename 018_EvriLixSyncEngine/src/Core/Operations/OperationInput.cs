/*
 * Base record for operation inputs; its ToString feeds the display name and yields the FileId, or
 * "---" when FileId is null.
 */
using EvriLix.Shared.Data;

namespace EvriLix.SyncEngine.Core.Operations;

internal abstract record OperationInput
{
    public virtual FileId? FileId { get; init; }
    public Guid? ParentOperationId { get; set; }

    public override string ToString() => FileId?.ToString() ?? "---";
}
