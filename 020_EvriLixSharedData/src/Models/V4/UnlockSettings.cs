/*
 * Supplies an identity id and a cache path, both required at initialization.
 */
namespace EvriLix.Shared.Data.Models.V4;

public class UnlockSettings
{
    public required Guid IdentityId { get; init; }
    public required string CachePath { get; init; }
}
