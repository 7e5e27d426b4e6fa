/*
 * JSON shape that pairs an identity id with its email address, read from snake_case property
 * names.
 */
using System.Text.Json.Serialization;

// ReSharper disable once CheckNamespace
namespace EvriLix.Sharing.Models;

public record MappedIdentityResponse
{
    [JsonPropertyName("identity_id")]
    public required Guid IdentityId { get; init; }

    [JsonPropertyName("email")]
    public required string Email { get; init; }
}
