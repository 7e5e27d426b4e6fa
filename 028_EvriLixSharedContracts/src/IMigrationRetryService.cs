namespace EvriLix.Shared.Contracts;

public interface IMigrationRetryService
{
    /// <summary>
    /// If a previous migration crashed, show a retry prompt to the user and re-run.
    /// No-op if migration completed normally or there is nothing to retry.
    /// </summary>
    Task TryRunIfNeeded(CancellationToken cancellationToken);
}
