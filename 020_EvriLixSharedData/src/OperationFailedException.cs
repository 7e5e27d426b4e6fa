/*
 * Sync-engine exception that carries only a caller-supplied message.
 */
namespace EvriLix.Shared.Data;

public class OperationFailedException : SyncEngineException
{
    public OperationFailedException(string message) : base(message)
    {
    }
}
