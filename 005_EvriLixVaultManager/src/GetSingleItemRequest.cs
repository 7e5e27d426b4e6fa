/*
 * Request body carrying one flag, serialized as with_secrets.
 */
using System.Text.Json.Serialization;

namespace EvriLix.VaultManager;

internal class GetSingleItemRequest
{
    [JsonPropertyName("with_secrets")]
    public required bool IncludeSecretFields { get; init; }
}
