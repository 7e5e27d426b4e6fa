using Newtonsoft.Json;

namespace EvriLix.Infrastructure.Feedback
{
    /// <summary>
    /// The feedback database's service account, serialized as Google's service account JSON. Its key is not in the
    /// repository: without one the client builder refuses the credentials, and a submission fails (logged) as any other error.
    /// </summary>
    public class GoogleCredentials
    {
        [JsonProperty("type")]
        public string Type { get; set; } = "service_account";

        [JsonProperty("project_id")]
        public string ProjectId { get; set; }

        [JsonProperty("private_key_id")]
        public string PrivateKeyId { get; set; }

        [JsonProperty("private_key")]
        public string PrivateKey { get; set; }

        [JsonProperty("client_email")]
        public string ClientEmail { get; set; }
    }
}
