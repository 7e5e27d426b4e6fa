/*
 * Immutable record of one item's sharing state; every property is required and init-only, so each
 * must be set in the object initializer and cannot change afterwards.
 */
using EvriLix.Shared.Data.Models.V4;

namespace EvriLix.Shared.Data.Models.Sharing;

public record ItemSharingData
{
    public required bool IsDirectory { get; init; }

    public required bool IsShared { get; init; }

    public required ShareUser Owner { get; init; }

    public required ShareUser[] UsersWithAccess { get; init; }

    public required LinkshareInfo Linkshare { get; init; }

    public required ShareUser LinkshareUser { get; init; }
}
