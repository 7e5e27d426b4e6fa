using System;
using System.Text.Json.Serialization;

namespace EvriLix.VaultManager.Models.Delete;

/// <summary>
/// Body of one item in the delete call: the item's current value and signatures, with the action
/// signature over "item-delete", the timestamp and the item id.
/// </summary>
internal class ItemDeleteRequest
{
    [JsonPropertyName("identity_key_id")]
    public required Guid IdentityKeyId { get; init; }

    [JsonPropertyName("item_id")]
    public required Guid ItemId { get; init; }

    [JsonPropertyName("value")]
    public required byte[] Value { get; init; }

    [JsonPropertyName("value_signature")]
    public required byte[] ValueSignature { get; init; }

    [JsonPropertyName("editor_signature")]
    public required byte[] EditorSignature { get; init; }

    [JsonPropertyName("value_version")]
    public required DateTimeOffset ValueVersion { get; init; }

    [JsonPropertyName("action_signature")]
    public required byte[] ActionSignature { get; init; }
}
