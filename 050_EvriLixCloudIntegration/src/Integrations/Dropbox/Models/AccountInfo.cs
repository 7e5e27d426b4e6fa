/*
 * Deserialized account response; only the account id is read.
 */
using Newtonsoft.Json;

namespace EvriLix.CloudIntegration.Integrations.Dropbox.Models {
    public class AccountInfo {
        [JsonProperty("account_id")]
        public string AccountId { get; set; }
    }
}
