using System;

namespace EvriLix.Shared.Data;

/// <summary>
/// Settings needed to unlock.
/// </summary>
public class UnlockSettings
{
    /// <summary>
    /// Identifier of the identity to unlock.
    /// </summary>
    public required Guid IdentityId { get; init; }

    /// <summary>
    /// Path of the folder to use for caching and configuration files.
    /// </summary>
    public required string CachePath { get; init; }
}
