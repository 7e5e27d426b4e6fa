/*
 * Server reply to a share, listing key shares under "shares" and pending email shares under
 * "pending".
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace EvriLix.Share.Models
{
    public class VaultItemShareResponse
    {
        [JsonProperty("shares")]
        public IEnumerable<VaultItemPendingShareKeyResponse> Shares { get; set; }

        [JsonProperty("pending")]
        public IEnumerable<VaultItemPendingShareResponse> Pending { get; set; }
    }
}
