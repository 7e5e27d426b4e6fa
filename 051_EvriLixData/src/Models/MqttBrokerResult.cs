using System;
using Newtonsoft.Json;

namespace EvriLix.Data.Models
{
    /// <summary>
    /// The notification center's broker and the credentials that the API hands out for it
    /// (v1/notifications/tokens); the MQTT client connects to the endpoint's host and port.
    /// </summary>
    public class MqttBrokerResult
    {
        [JsonProperty("endpoint")]
        public Uri Endpoint { get; set; }

        [JsonProperty("username")]
        public string UserName { get; set; }

        [JsonProperty("password")]
        public string Password { get; set; }
    }
}
