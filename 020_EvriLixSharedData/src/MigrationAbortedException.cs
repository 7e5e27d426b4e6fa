/*
 * Plain exception that carries only a caller-supplied message.
 */
using System;

namespace EvriLix.Shared.Data;

public class MigrationAbortedException : Exception
{
    public MigrationAbortedException(string message) : base(message)
    {
    }
}
