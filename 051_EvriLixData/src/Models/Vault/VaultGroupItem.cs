using System;
using EvriLix.Data.Models.Vault.Keys;

namespace EvriLix.Data.Models.Vault
{
    /// <summary>
    /// A group of the user's organization as the vault holds it: its id, its details, its public keys
    /// (which shares with the group are sealed to) and one key for each member.
    /// </summary>
    public class VaultGroupItem
    {
        public Guid Id { get; set; }
        public ItemDetails ItemDetails { get; set; }
        public byte[] PublicKey { get; set; }
        public byte[] SecretPublicKey { get; set; }
        public VaultSharableItemKey[] Keys { get; set; } = Array.Empty<VaultSharableItemKey>();
    }

    /// <summary>
    /// What the vault shows of an item: its title.
    /// </summary>
    public class ItemDetails
    {
        public string Title { get; set; }
    }
}
