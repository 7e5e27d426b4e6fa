/*
 * Exception that may wrap a cause; the wrapping form passes an empty message.
 */
using System;

namespace EvriLix.Shared.Data;

public class TreeNodeRenameException : Exception
{
    public TreeNodeRenameException() : base()
    {
    }
    
    public TreeNodeRenameException(Exception innerException) : base(string.Empty, innerException)
    {
    }
}
