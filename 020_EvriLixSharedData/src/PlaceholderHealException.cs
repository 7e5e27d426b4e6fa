/*
 * Sync-engine exception that carries only a caller-supplied message.
 */
namespace EvriLix.Shared.Data;

public class PlaceholderHealException : SyncEngineException
{
    public PlaceholderHealException(string message) : base(message)
    {
    }
}
