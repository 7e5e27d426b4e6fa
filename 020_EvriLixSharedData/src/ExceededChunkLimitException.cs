/*
 * Exception with no message; its type alone signals the condition.
 */
using System;

namespace EvriLix.Shared.Data;

public class ExceededChunkLimitException : Exception
{
    public ExceededChunkLimitException() : base()
    {
    }
}
