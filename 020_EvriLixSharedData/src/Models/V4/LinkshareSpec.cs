/*
 * Gives the expiration moment and the secure code bytes for a link share.
 */
using System.Diagnostics.CodeAnalysis;

namespace EvriLix.Shared.Data.Models.V4;

public sealed record LinkshareSpec
{
    [SetsRequiredMembers]
    private LinkshareSpec(LinkshareSpec original)
    {
        ExpirationDate = original.ExpirationDate;
        SecureCode = original.SecureCode;
    }

    public LinkshareSpec() { }

    public required DateTimeOffset ExpirationDate;
    /// <summary>
    /// Record equality compares this by reference, unlike ContentHash, which compares bytes.
    /// </summary>
    public required byte[] SecureCode;
}
