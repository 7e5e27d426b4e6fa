/*
 * Sync-engine exception that carries only a caller-supplied message.
 */
namespace EvriLix.Shared.Data;

public class SyncEngineStalledException : SyncEngineException
{
    public SyncEngineStalledException(string message) : base(message)
    {
    }
}
