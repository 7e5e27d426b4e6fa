/*
 * Wraps a StartableOperation as a queue entry. It takes its name and its dependency from the
 * operation and stamps the moment it was queued.
 */
using EvriLix.Shared.Data;

namespace EvriLix.SyncEngine.Models;

internal record QueuedOperationRequest : QueuedOperationInfo
{
    public required StartableOperation Operation { init; get; }
    public required FileId? FileId { init; get; }
    public override DateTimeOffset QueuedAt => QueuedAtField;
    /// <summary>
    /// Set once, in local time, when the record is constructed. A copy made with a with expression
    /// copies this field and keeps the original time.
    /// </summary>
    private readonly DateTimeOffset QueuedAtField = DateTimeOffset.Now;
    public override string OperationName =>
        $"{Operation.OperationName} - {Operation.CurrentDisplayName}";
    public override Guid? DependsOn => Operation.ParentOperationId;

    /// <summary>
    /// Yields the record-style form QueuedOperationRequest { members }, with the members supplied
    /// by PrintMembers.
    /// </summary>
    public override string ToString()
    {
        var builder = new System.Text.StringBuilder();
        builder.Append(nameof(QueuedOperationRequest));
        builder.Append(" { ");
        if (PrintMembers(builder))
        {
            builder.Append(' ');
        }
        builder.Append('}');
        return builder.ToString();
    }

    /// <summary>
    /// Appends the base members first, with a separator only if the base wrote any, then Operation
    /// and FileId. Returning true tells ToString to add a space before the closing brace.
    /// </summary>
    protected override bool PrintMembers(System.Text.StringBuilder builder)
    {
        if (base.PrintMembers(builder))
        {
            builder.Append(", ");
        }
        builder.Append(nameof(Operation));
        builder.Append(" = ");
        builder.Append(Operation);
        builder.Append(", ");
        builder.Append(nameof(FileId));
        builder.Append(" = ");
        builder.Append(FileId.ToString());
        return true;
    }
}
