/*
 * Reports asynchronously whether legacy containers or a legacy keychain exist.
 */
namespace EvriLix.Shared.Contracts;

public interface ILegacyContainersService
{
    Task<bool> LegacyContainersExist(CancellationToken cancellationToken = default);

    Task<bool> LegacyKeychainExists(CancellationToken cancellationToken = default);
}
