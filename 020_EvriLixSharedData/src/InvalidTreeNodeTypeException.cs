/*
 * Exception with no custom message; its type alone conveys the error.
 */
using System;

namespace EvriLix.Shared.Data;

public class InvalidTreeNodeTypeException : Exception
{
    public InvalidTreeNodeTypeException()
    {
    }
}
