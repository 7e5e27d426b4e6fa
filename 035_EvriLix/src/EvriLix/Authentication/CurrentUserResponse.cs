/*
 * Deserialization shape for the signed-in user. Every field is required, so a response missing any
 * of them fails to deserialize.
 */
using System;
using System.Text.Json.Serialization;
using EvriLix.Shared.Core;
using EvriLix.Shared.Core.JsonConverters;

namespace EvriLix.Authentication
{
    class CurrentUserResponse
    {
        [JsonPropertyName("id")]
        public required int Id { get; init; }

        [JsonPropertyName("created_at")]
        public required DateTimeOffset CreatedAt { get; init; }

        [JsonPropertyName("updated_at")]
        public required DateTimeOffset UpdatedAt { get; init; }

        /// <summary>
        /// The salt is read through the shared JsonBase64Converter instead of the serializer's
        /// default byte-array handling.
        /// </summary>
        [JsonPropertyName("salt")]
        [JsonConverter(typeof(JsonBase64Converter))]
        public required byte[] Salt { get; init; }

        [JsonPropertyName("uuid")]
        public required Guid Uuid { get; init; }

        [JsonPropertyName("email")]
        public required string Email { get; init; }

        [JsonPropertyName("cloud_uri")]
        public required string CloudUri { get; init; }
    }
}
