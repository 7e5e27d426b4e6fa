/*
 * Init-only record bundling a session's secure key, token and cache path, all required.
 */
using System.Security;
using System.Diagnostics.CodeAnalysis;

namespace EvriLix.Shared.Data;

public record SessionSettings
{
    public required SecureString Key { get; init; }

    public required string Token { get; init; }

    public required string CachePath { get; init; }
}
