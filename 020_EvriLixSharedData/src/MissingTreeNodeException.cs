/*
 * Exception with no custom message; its type alone signals the condition.
 */
using System;

namespace EvriLix.Shared.Data;

public class MissingTreeNodeException : Exception
{
    public MissingTreeNodeException() : base()
    {
    }
}
