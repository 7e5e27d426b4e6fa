using System;
using System.Diagnostics.CodeAnalysis;

namespace EvriLix.Shared.Data;

/// <summary>
/// Creation spec for the share link: its expiration date and secure code.
/// </summary>
public sealed record ShareLinkSpec()
{
    /// <summary>
    /// Public fields; the SecureCode array is held by reference, so later changes to it show
    /// through this spec.
    /// </summary>
    public required DateTimeOffset ExpirationDate;

    public required byte[] SecureCode;
}
