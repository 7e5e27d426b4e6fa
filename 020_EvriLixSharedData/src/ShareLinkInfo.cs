using System;
using System.Diagnostics.CodeAnalysis;

namespace EvriLix.Shared.Data;

/// <summary>
/// Public info including link expiration date.
/// </summary>
public sealed record ShareLinkInfo()
{
    /// <summary>
    /// Public fields, still writable after construction; the secret and code arrays are shared by
    /// reference, not copied.
    /// </summary>
    public required byte[] LinkSecret;

    public required DateTimeOffset ExpirationDate;

    public required byte[] SecureCode;
}
