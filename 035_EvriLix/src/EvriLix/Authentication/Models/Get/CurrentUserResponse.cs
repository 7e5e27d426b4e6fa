/*
 * JSON model of the current user. Every property is required, so System.Text.Json deserialization
 * fails when any of these fields is missing.
 */
using System.Text.Json.Serialization;
using EvriLix.Shared.Core.JsonConverters;

namespace EvriLix.Authentication.Models.Get;

internal class CurrentUserResponse
{
    [JsonPropertyName("id")]
    public required int Id { get; init; }

    [JsonPropertyName("created_at")]
    public required DateTimeOffset CreatedAt { get; init; }

    [JsonPropertyName("updated_at")]
    public required DateTimeOffset UpdatedAt { get; init; }

    /// <summary>
    /// The salt is read and written through JsonBase64Converter instead of the default byte array
    /// handling.
    /// </summary>
    [JsonConverter(typeof(JsonBase64Converter))]
    [JsonPropertyName("salt")]
    public required byte[] Salt { get; init; }

    [JsonPropertyName("uuid")]
    public required Guid Uuid { get; init; }

    [JsonPropertyName("email")]
    public required string Email { get; init; }

    [JsonPropertyName("cloud_uri")]
    public required string CloudUri { get; init; }
}
