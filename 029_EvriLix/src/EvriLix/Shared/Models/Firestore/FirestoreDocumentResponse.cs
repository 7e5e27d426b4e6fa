using System.Text.Json.Serialization;

namespace EvriLix.Shared.Models.Firestore;

/// <summary>
/// Maps a Firestore REST document: its resource name, creation and update times, and fields. Each
/// field is keyed by name and holds an entry keyed by its Firestore value type.
/// </summary>
internal class FirestoreDocumentResponse
{
    [JsonPropertyName("name")]
    public required string Name { get; init; }

    [JsonPropertyName("fields")]
    public required Dictionary<string, Dictionary<FirestoreDataType, object>> Fields { get; init; }

    [JsonPropertyName("createTime")]
    public required DateTimeOffset CreateTime { get; init; }

    [JsonPropertyName("updateTime")]
    public required DateTimeOffset UpdateTime { get; init; }
}
