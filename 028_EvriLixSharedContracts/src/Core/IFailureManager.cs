/*
 * Retries the most recently failed work asynchronously, with a cancellation token.
 */
namespace EvriLix.Shared.Contracts.Core;

public interface IFailureManager
{
    Task RetryLastFailed(CancellationToken cancellationToken);
}
