/*
 * Init-only settings holding an identity id and a cache path.
 */
namespace EvriLix.Shared.Data;

public class DeviceRegistrationSettings
{
    public required Guid IdentityId { get; init; }

    public required string CachePath { get; init; }
}
