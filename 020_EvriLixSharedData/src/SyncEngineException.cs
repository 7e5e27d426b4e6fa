/*
 * Base of the sync-engine exceptions, built from a message and an optional inner exception.
 */
using System;

namespace EvriLix.Shared.Data;

public class SyncEngineException : Exception
{
    public SyncEngineException(string message) : base(message)
    {
    }

    public SyncEngineException(string message, Exception ex) : base(message, ex)
    {
    }
}
