/*
 * Query body for one identity's items, filtered by an array of item types, with flags for deleted
 * items, secrets and values, and an optional page.
 */
using System.Text.Json.Serialization;

namespace EvriLix.VaultManager;

internal class GetItemsRequest
{
    [JsonPropertyName("identity_id")]
    public required Guid IdentityId { get; init; }

    [JsonPropertyName("type")]
    public required ItemType[] ItemType { get; init; }

    /// <summary>
    /// Sent as a JSON number, not a boolean.
    /// </summary>
    [JsonPropertyName("with_deleted")]
    public required int WithDeletedItems { get; init; }

    [JsonPropertyName("with_secrets")]
    public required bool WithSecrets { get; init; }

    [JsonPropertyName("with_value")]
    public required bool WithValue { get; init; }

    [JsonPropertyName("page")]
    public int? Page { get; init; }
}
