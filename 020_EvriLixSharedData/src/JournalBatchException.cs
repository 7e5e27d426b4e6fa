/*
 * Sync-engine exception that carries only a caller-supplied message.
 */
namespace EvriLix.Shared.Data;

public class JournalBatchException : SyncEngineException
{
    public JournalBatchException(string message) : base(message)
    {
    }
}
