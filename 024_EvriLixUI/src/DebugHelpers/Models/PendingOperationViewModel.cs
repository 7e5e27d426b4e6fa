/*
 * Holds the name and queue time of a waiting operation, copied once from a QueuedOperationInfo by
 * FromEvent, for display in the debug UI.
 */
using System;
using EvriLix.Shared.Data;

namespace EvriLix.UI.DebugHelpers.Models;

public class PendingOperationViewModel
{
    public required string OperationType { get; init; }
    public required DateTimeOffset QueuedTime { get; init; }

    public static PendingOperationViewModel FromEvent(QueuedOperationInfo operationInfo)
    {
        return new PendingOperationViewModel
            {
                OperationType = operationInfo.OperationName,
                QueuedTime = operationInfo.QueuedAt,
            };
    }
}
