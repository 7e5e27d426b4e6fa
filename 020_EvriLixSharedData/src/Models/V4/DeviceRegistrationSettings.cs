/*
 * Holds the identity id and the cache path that a device registers with.
 */
namespace EvriLix.Shared.Data.Models.V4;

public class DeviceRegistrationSettings
{
    public required Guid IdentityId { get; init; }
    public required string CachePath { get; init; }
}
