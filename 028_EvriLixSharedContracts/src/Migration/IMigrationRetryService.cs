/*
 * Runs the migration retry when it is needed, with a cancellation token.
 */
namespace EvriLix.Shared.Contracts.Migration;

public interface IMigrationRetryService
{
    Task TryRunIfNeeded(CancellationToken cancellationToken);
}
