/*
 * Returns the id of a newly created link share along with its secret bytes.
 */
using System.Diagnostics.CodeAnalysis;

namespace EvriLix.Shared.Data.Models.V4;

public record LinkshareCreationResult
{
    [SetsRequiredMembers]
    protected LinkshareCreationResult(LinkshareCreationResult original)
    {
        LinkSecret = original.LinkSecret;
        LinkshareId = original.LinkshareId;
    }

    public LinkshareCreationResult()
    {
    }

    /// <summary>
    /// Record equality compares this array by reference, and with-copies share it.
    /// </summary>
    public required byte[] LinkSecret;
    public required Guid LinkshareId;
}
