/*
 * Plain exception that carries only a caller-supplied message.
 */
using System;

namespace EvriLix.Shared.Data;

public class MigrationIncompleteException : Exception
{
    public MigrationIncompleteException(string message) : base(message)
    {
    }
}
