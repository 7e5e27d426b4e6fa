/*
 * Holds a key generation reply read by Newtonsoft.Json from the publicKey, privateKey,
 * errorMessage and success keys. Error maps to errorMessage.
 */
using Newtonsoft.Json;

namespace EvriLix.Cloud.NLSync.DataContracts
{
    public class NLCloudKeyGenerationResult
    {
        [JsonProperty(PropertyName = "publicKey")]
        public string PublicKey { get; set; }

        [JsonProperty(PropertyName = "errorMessage")]
        public string Error { get; set; }

        [JsonProperty(PropertyName = "privateKey")]
        public string PrivateKey { get; set; }

        [JsonProperty(PropertyName = "success")]
        public bool Success { get; set; }
    }
}
