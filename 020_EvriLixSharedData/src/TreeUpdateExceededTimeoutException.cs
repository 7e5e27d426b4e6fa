/*
 * Plain exception that always wraps a cause alongside a caller-supplied message.
 */
using System;

namespace EvriLix.Shared.Data;

public class TreeUpdateExceededTimeoutException : Exception
{
    public TreeUpdateExceededTimeoutException(string message, Exception exception) : base(message, exception)
    {
    }
}
