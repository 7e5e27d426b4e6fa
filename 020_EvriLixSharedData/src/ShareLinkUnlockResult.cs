using System;
using System.Diagnostics.CodeAnalysis;

namespace EvriLix.Shared.Data;

/// <summary>
/// This record is returned after the successful unlocking of the share link, it contains the JournalId
/// enclosed in the shared link.
/// </summary>
public record ShareLinkUnlockResult
{
    /// <summary>
    /// Public field rather than property; it carries only the journal id, nothing about expiry or
    /// secret.
    /// </summary>
    public required Guid JournalId;
}
