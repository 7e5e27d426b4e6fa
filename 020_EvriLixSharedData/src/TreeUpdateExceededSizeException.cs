/*
 * Plain exception that carries only a caller-supplied message.
 */
using System;

namespace EvriLix.Shared.Data;

public class TreeUpdateExceededSizeException : Exception
{
    public TreeUpdateExceededSizeException(string message) : base(message)
    {
    }
}
