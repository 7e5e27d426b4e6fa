using EvriLix.Shared.Data;
using EvriLix.SyncEngine.Core.Operations;
using EvriLix.SyncEngine.Core.RunState;

namespace EvriLix.SyncEngine.Contracts;

internal interface IOperationRequestor
{
    /// <summary>
    /// parentOperationId links a child request to the operation that issued it.
    /// </summary>
    void RequestSpecificOperation<TInput>(TInput input, Guid? parentOperationId = null)
        where TInput : OperationInput;

    void RequestPause(PauseReason reason);

    /// <summary>
    /// True when a pending reconcile for the file made this one redundant.
    /// </summary>
    bool TrySuppressRedundantReconcile(FileId fileId);

    /// <summary>
    /// True when an in-flight remote reconciliation holds the node; it reconciles the node again
    /// when it finishes.
    /// </summary>
    bool TryDeferToNodeHolder(RemoteNodeKey nodeKey);
}
