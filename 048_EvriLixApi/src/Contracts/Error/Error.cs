/*
 * Error body whose errors key holds one code-and-message object, not a list.
 */
using Newtonsoft.Json;

namespace EvriLix.Api.Contracts.Error
{
    public class Error
    {
        [JsonProperty("errors")] public ErrorMessage Message { get; set; }
    }
}
