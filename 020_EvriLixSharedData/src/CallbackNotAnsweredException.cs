/*
 * Sync-engine exception that carries only a caller-supplied message.
 */
namespace EvriLix.Shared.Data;

public class CallbackNotAnsweredException : SyncEngineException
{
    public CallbackNotAnsweredException(string message) : base(message)
    {
    }
}
