/*
 * Plain exception built from a message, optionally wrapping the exception that caused it.
 */
using System;

namespace EvriLix.Shared.Data;

public class MigrationDiagnosticsException : Exception
{
    public MigrationDiagnosticsException(string message) : base(message)
    {
    }
    
    public MigrationDiagnosticsException(string message, Exception innerException) : base(message, innerException)
    {
    }
}
