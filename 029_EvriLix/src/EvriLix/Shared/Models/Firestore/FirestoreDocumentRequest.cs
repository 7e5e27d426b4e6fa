/*
 * Request body whose "fields" map each field name to one value keyed by its Firestore data type.
 */
using System.Text.Json.Serialization;

namespace EvriLix.Shared.Models.Firestore;

internal class FirestoreDocumentRequest
{
    [JsonPropertyName("fields")]
    public required Dictionary<string, Dictionary<FirestoreDataType, object?>> Fields { get; init; }
}
