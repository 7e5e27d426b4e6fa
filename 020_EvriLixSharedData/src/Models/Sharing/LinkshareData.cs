/*
 * Immutable record holding one link share's id, secret, expiration date and secure code; all four
 * must be set when it is created.
 */
namespace EvriLix.Shared.Data.Models.Sharing;

public record LinkshareData
{
    public required Guid LinkshareId { get; init; }

    public required string LinkSecret { get; init; }

    public required DateTimeOffset ExpirationDate { get; init; }

    public required string SecureCode { get; init; }
}
