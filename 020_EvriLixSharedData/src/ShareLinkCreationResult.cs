using System;
using System.Diagnostics.CodeAnalysis;

namespace EvriLix.Shared.Data;

/// <summary>
/// Result of a created share link: the link secret and the identifier of the share link.
/// </summary>
public record ShareLinkCreationResult
{
    /// <summary>
    /// Public fields rather than init properties, so both stay writable after construction.
    /// </summary>
    public required byte[] LinkSecret;

    public required Guid ShareLinkId;
}
