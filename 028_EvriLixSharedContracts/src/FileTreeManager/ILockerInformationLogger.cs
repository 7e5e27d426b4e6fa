/*
 * Logs locker information asynchronously, with a cancellation token.
 */
namespace EvriLix.Shared.Contracts.FileTreeManager;

public interface ILockerInformationLogger
{
    Task LogInformation(CancellationToken cancellationToken);
}
