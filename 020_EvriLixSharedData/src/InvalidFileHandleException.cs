/*
 * Plain exception that carries only a caller-supplied message.
 */
using System;

namespace EvriLix.Shared.Data;

public class InvalidFileHandleException : Exception
{
    public InvalidFileHandleException(string message) : base(message)
    {
    }
}
