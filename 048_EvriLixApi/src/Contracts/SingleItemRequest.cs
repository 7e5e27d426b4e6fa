/*
 * Request flag asking for secret fields to be included in a returned item.
 */
using Newtonsoft.Json;

namespace EvriLix.Api.Contracts
{
    public class SingleItemRequest
    {
        [JsonProperty("with_secrets")] public bool IncludeSecretFields { get; set; }
    }
}
