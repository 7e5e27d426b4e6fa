/*
 * Plain exception that carries only a caller-supplied message.
 */
using System;

namespace EvriLix.Shared.Data;

public class InvalidFileSignatureException : Exception
{
    public InvalidFileSignatureException(string message) : base(message)
    {
    }
}
