/*
 * Plain exception built from a message, optionally wrapping the exception that caused it.
 */
using System;

namespace EvriLix.Shared.Data;

public class InitChainFailureException : Exception
{
    public InitChainFailureException(string message) : base(message)
    {
    }
    
    public InitChainFailureException(string message, Exception innerException) : base(message, innerException)
    {
    }
}
