using Newtonsoft.Json;

namespace EvriLix.Api.Contracts
{
    /// <summary>
    /// A request body that carries its payload under "data".
    /// </summary>
    public class HttpRequestDataContent
    {
        public HttpRequestDataContent(object data)
        {
            Data = data;
        }

        [JsonProperty("data")] public object Data { get; }
    }
}
