/*
 * Plain exception built from a message, optionally wrapping the exception that caused it.
 */
using System;

namespace EvriLix.Shared.Data;

public class DehydrationFailureException : Exception
{
    public DehydrationFailureException(string message, Exception ex) : base(message, ex)
    {
    }
    
    public DehydrationFailureException(string message) : base(message)
    {
    }
}
