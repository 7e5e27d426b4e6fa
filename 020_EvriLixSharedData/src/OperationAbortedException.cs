/*
 * Sync-engine exception whose message is the caller-supplied reason.
 */
namespace EvriLix.Shared.Data;

public class OperationAbortedException : SyncEngineException
{
    public OperationAbortedException(string reason) : base(reason)
    {
    }
}
