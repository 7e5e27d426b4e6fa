using EvriLix.Shared.Data;

namespace EvriLix.SyncEngine.Contracts;

/// <summary>
/// Optional recorder of requested and started operations.
/// </summary>
internal interface IOperationDebugSink
{
    /// <summary>
    /// Called when a request is queued.
    /// </summary>
    void RecordRequested(QueuedOperationInfo request);

    /// <summary>
    /// Called when a queued request begins running as an operation.
    /// </summary>
    void RecordStarted(QueuedOperationInfo request, BaseOperationInfo operation);

    /// <summary>
    /// Drops the recorded waiting requests.
    /// </summary>
    void ClearWaiting();
}
