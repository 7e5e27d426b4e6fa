using System;
using Newtonsoft.Json;

namespace EvriLix.Data.Models.Vault
{
    /// <summary>
    /// An item to delete (DELETE v2/users/identities/items).
    /// </summary>
    public class VaultItemDeleteRequest
    {
        [JsonProperty("id")] public Guid Id { get; set; }
    }
}
