using Melranex.Communication.Ipc.Data.Abstract;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Melranex.Communication.Ipc.Data.Json
{
    /// <summary>
    /// JSON object that represents errors that could occur when communicating with the API from the IsolatedMaintenanceComponent.
    /// </summary>
    public class ErrorMessage : JsonMessage
    {
        /// <summary>
        /// Error code.
        /// </summary>
        [JsonProperty("code")]
        [JsonConverter(typeof(StringEnumConverter))]
        public ErrorCode Code { get; set; }

        /// <summary>
        /// Details about the error that occurred.
        /// </summary>
        [JsonProperty("details")]
        public string Details { get; set; }
    }
}
