/*
 * Names one pending email address to remove from a share.
 */
using Newtonsoft.Json;

namespace EvriLix.Share.Models
{
    public class VaultItemRemoveSharePending
    {
        [JsonProperty("email")]
        public string Email { get; set; }
    }
}
