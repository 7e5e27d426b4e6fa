using Newtonsoft.Json;
using EvriLix.Api.Contracts.Error;

namespace EvriLix.Api.Utility
{
    /// <summary>
    /// The error body of a refused API call: {"errors": {"code": ..., "message": ...}}.
    /// </summary>
    public class BaseErrorModel
    {
        [JsonProperty("errors")] public ErrorMessage Errors { get; set; }
    }
}
