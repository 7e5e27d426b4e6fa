/*
 * Records a queued request: its input, FileId and operation type, when it was queued, a readable
 * name, and the parent operation it depends on.
 */
using EvriLix.Shared.Data;

namespace EvriLix.SyncEngine;

internal record QueuedOperationRequest : QueuedOperationInfo
{
    public required OperationInput Input { get; init; }

    public required FileId? FileId { get; init; }

    public required Type OperationType { get; init; }

    public override DateTimeOffset QueuedAt { get; } = DateTimeOffset.Now;

    public override string OperationName => $"{NameOf(OperationType)} - {Input}";

    public override Guid? DependsOn => Input.ParentOperationId;

    /// <summary>
    /// Example: DirectoryScanOperation becomes "DirectoryScan", with an ordinal, case-sensitive
    /// suffix check.
    /// </summary>
    private static string NameOf(Type operationType)
    {
        var name = operationType.Name;
        return name.EndsWith("Operation", StringComparison.Ordinal)
            ? name[..^"Operation".Length]
            : name;
    }
}
