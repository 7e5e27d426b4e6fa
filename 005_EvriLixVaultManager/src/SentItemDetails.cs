/*
 * JSON payload carrying only an item's title, under the key "title".
 */
using System.Text.Json.Serialization;

namespace EvriLix.VaultManager;

internal class SentItemDetails
{
    [JsonPropertyName("title")]
    public required string Title { get; init; }
}
