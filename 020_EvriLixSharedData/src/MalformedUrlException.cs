/*
 * Plain exception that carries only a caller-supplied message.
 */
using System;

namespace EvriLix.Shared.Data;

public class MalformedUrlException : Exception
{
    public MalformedUrlException(string message) : base(message)
    {
    }
}
