/*
 * Logs locker information asynchronously; the cancellation token is required.
 */
namespace EvriLix.Shared.Contracts;

public interface ILockerInformationLogger
{
    Task LogInformation(CancellationToken cancellationToken);
}
