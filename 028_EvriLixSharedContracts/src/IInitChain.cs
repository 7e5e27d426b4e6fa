/*
 * Declares a single cancellable asynchronous initialization; the token is required, not defaulted.
 */
namespace EvriLix.Shared.Contracts;

public interface IInitChain
{
    Task Init(CancellationToken cancellationToken);
}
