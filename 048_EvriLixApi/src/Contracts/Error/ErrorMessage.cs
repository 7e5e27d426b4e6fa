/*
 * One error entry under the errors key: a numeric code and its text.
 */
using Newtonsoft.Json;

namespace EvriLix.Api.Contracts.Error
{
    public class ErrorMessage
    {
        [JsonProperty("code")] public int Code { get; set; }
        [JsonProperty("message")] public string Message { get; set; }
    }
}
