namespace EvriLix.Shared.Data.Exceptions.Jobs;

/// <summary>
/// Thrown when a sync job fails with an error that cannot be recovered from automatically.
/// </summary>
public class UnrecoverableJobFailureException(string message, Exception innerException)
    : Exception(message, innerException);
