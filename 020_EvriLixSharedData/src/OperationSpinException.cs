/*
 * Sync-engine exception that carries only a caller-supplied message.
 */
namespace EvriLix.Shared.Data;

public class OperationSpinException : SyncEngineException
{
    public OperationSpinException(string message) : base(message)
    {
    }
}
