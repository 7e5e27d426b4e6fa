using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace EvriLix.Api.Utility
{
    /// <summary>
    /// The JSON bodies of the API's requests and responses (Newtonsoft), and the HEAD request of the
    /// connection check.
    /// </summary>
    public static class HttpClientExtensions
    {
        private const string JSON_MEDIA_TYPE = "application/json";

        /// <summary>
        /// The object as a UTF-8 JSON body; a resolver, when given, names and converts its properties.
        /// </summary>
        public static StringContent SerializeContent(this object content, IContractResolver resolver = null)
        {
            var settings = new JsonSerializerSettings();
            if (resolver != null)
            {
                settings.ContractResolver = resolver;
            }

            return new StringContent(JsonConvert.SerializeObject(content, settings), Encoding.UTF8, JSON_MEDIA_TYPE);
        }

        /// <summary>
        /// The body read as JSON; an empty body gives default.
        /// </summary>
        public static async Task<T> ReadAsJsonAsync<T>(this HttpContent content, JsonSerializerSettings settings = null)
        {
            var json = await content.ReadAsStringAsync();
            return string.IsNullOrWhiteSpace(json) ? default : JsonConvert.DeserializeObject<T>(json, settings);
        }

        public static async Task<HttpResponseMessage> HeadAsync(this HttpClient client, string uri, CancellationToken token)
        {
            using var request = new HttpRequestMessage(HttpMethod.Head, uri);
            return await client.SendAsync(request, token);
        }
    }
}
