/*
 * Plain exception that carries only a caller-supplied message.
 */
using System;

namespace EvriLix.Shared.Data;

public class MigrationCompletedDiagnosticsException : Exception
{
    public MigrationCompletedDiagnosticsException(string message) : base(message)
    {
    }
}
