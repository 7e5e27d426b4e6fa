/*
 * Base for the sync engine errors, built from a message and an optional inner exception.
 */
namespace EvriLix.Shared.Data.Exceptions.SyncEngine;

public class SyncEngineException : Exception
{
    public SyncEngineException(string message)
        : base(message) { }

    public SyncEngineException(string message, Exception ex)
        : base(message, ex) { }
}
