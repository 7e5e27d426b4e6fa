using System.Text.Json.Serialization;

namespace EvriLix.VaultManager.Models.Get;

/// <summary>
/// One page of the items listing, with the page count the server reports.
/// </summary>
internal class BackendItemsResponse
{
    [JsonPropertyName("items")]
    public required BackendItemWithSecrets[] Items { get; init; }

    [JsonPropertyName("pages")]
    public required int Pages { get; init; }
}
