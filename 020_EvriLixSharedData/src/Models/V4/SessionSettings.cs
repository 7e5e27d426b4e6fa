/*
 * Holds a key as a SecureString, plus a plain token string and a cache path.
 */
using System.Security;

namespace EvriLix.Shared.Data.Models.V4;

public record SessionSettings
{
    public required SecureString Key { get; init; }
    public required string Token { get; init; }
    public required string CachePath { get; init; }
}
