namespace EvriLix.Shared.Data.Exceptions;

/// <summary>
/// This exception lets us know in Sentry that Loose Files were found after the migration process had been completed.
/// </summary>
public class MigrationCompletedDiagnosticsException(string message) : Exception(message);
