/*
 * Holds a link share's secret, its expiration moment and its secure code bytes.
 */
using System.Diagnostics.CodeAnalysis;

namespace EvriLix.Shared.Data.Models.V4;

public sealed record LinkshareInfo
{
    /// <summary>
    /// This constructor is private because the record is sealed; both byte arrays are shared with
    /// copies and compared by reference.
    /// </summary>
    [SetsRequiredMembers]
    private LinkshareInfo(LinkshareInfo original)
    {
        LinkSecret = original.LinkSecret;
        ExpirationDate = original.ExpirationDate;
        SecureCode = original.SecureCode;
    }

    public LinkshareInfo() { }

    public required byte[] LinkSecret;
    public required DateTimeOffset ExpirationDate;
    public required byte[] SecureCode;
}
