/*
 * Base for operations the queue can start asynchronously and cancel.
 */
using EvriLix.Shared.Data;

namespace EvriLix.SyncEngine.Models;

internal abstract class StartableOperation : BaseOperationInfo
{
    public abstract Task<Core.Operations.OperationResult> Start(CancellationToken ct);
    public abstract void Cancel();
}
