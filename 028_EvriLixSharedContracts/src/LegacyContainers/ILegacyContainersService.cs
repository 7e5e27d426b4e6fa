/*
 * Checks asynchronously whether legacy containers exist or whether a legacy keychain exists.
 */
namespace EvriLix.Shared.Contracts.LegacyContainers;

public interface ILegacyContainersService
{
    Task<bool> LegacyContainersExist(CancellationToken cancellationToken = default);

    Task<bool> LegacyKeychainExists(CancellationToken cancellationToken = default);
}
