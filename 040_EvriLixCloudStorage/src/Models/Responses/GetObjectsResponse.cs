/*
 * One page of listed objects, giving each object's GUID, creation time and optional path, plus
 * optional links for this page and the next.
 */
using System.Text.Json.Serialization;

namespace EvriLix.CloudStorage.Models.Responses;

public record GetObjectsResponse
{
    /// <summary>
    /// Marked required, so System.Text.Json deserialization fails when the items property is
    /// missing.
    /// </summary>
    [JsonPropertyName("items")]
    public required GetObjectResponseItem[] Items { get; init; }

    [JsonPropertyName("self")]
    public string? Self { get; init; }

    [JsonPropertyName("next")]
    public string? Next { get; init; }
}

public record GetObjectResponseItem
{
    [JsonPropertyName("uploaded_object_id")]
    public required Guid UploadedObjectId { get; init; }

    [JsonPropertyName("created_at")]
    public required DateTimeOffset CreatedAt { get; init; }

    [JsonPropertyName("next_cloud_path")]
    public string? NextCloudPath { get; init; }
}
