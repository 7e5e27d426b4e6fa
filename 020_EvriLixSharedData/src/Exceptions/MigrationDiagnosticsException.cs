/*
 * Built from a message, with an optional inner exception that carries the underlying failure.
 */
namespace EvriLix.Shared.Data.Exceptions;

public class MigrationDiagnosticsException : Exception
{
    public MigrationDiagnosticsException(string message)
        : base(message) { }

    public MigrationDiagnosticsException(string message, Exception innerException)
        : base(message, innerException) { }
}
