/*
 * Deserialization target for a decrypted locker definition, mapping snake_case JSON fields to a
 * name, item id, nested ContainerKeys, version data and a deletion flag.
 */
using System.Text.Json.Serialization;

namespace EvriLix.VaultManager;

internal class DecryptedLockerDefinition
{
    [JsonPropertyName("name")]
    public required string LockerName { get; init; }

    [JsonPropertyName("item_id")]
    public required Guid Guid { get; init; }

    [JsonPropertyName("keys")]
    public required ContainerKeys Keys { get; init; }

    [JsonPropertyName("config_version")]
    public required string ConfigVersion { get; init; }

    [JsonPropertyName("crypto_version")]
    public required int CryptoConfigVersion { get; init; }

    /// <summary>
    /// The only optional member; every other property is required, so System.Text.Json rejects JSON
    /// that lacks any of them.
    /// </summary>
    [JsonPropertyName("shard_url")]
    public string? ShardUrl { get; init; }

    [JsonPropertyName("marked_for_deletion")]
    public required bool MarkedForDeletion { get; init; }
}
