using System.Text.Json.Serialization;

namespace EvriLix.VaultManager.Models.Get.WithoutValues;

/// <summary>
/// One page of the items listing without values, with the page count the server reports.
/// </summary>
internal class BackendItemsWithoutValuesResponse
{
    [JsonPropertyName("items")]
    public required BackendItemWithoutValue[] Items { get; init; }

    [JsonPropertyName("pages")]
    public required int Pages { get; init; }
}
