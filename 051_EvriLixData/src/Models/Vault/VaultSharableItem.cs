using System;
using EvriLix.Data.Enums;
using EvriLix.Data.Models.Vault.Keys;

namespace EvriLix.Data.Models.Vault
{
    /// <summary>
    /// An item of the vault that can be shared, such as a locker: its id and type, the user's own
    /// key to it, every key to it (one for each user or group it is shared with), and the key that
    /// the client decrypts it with, once resolved, and its shares still waiting for a receiver
    /// without an account. Its encrypted value, secret and signatures are
    /// those of a VaultItem.
    /// </summary>
    public class VaultSharableItem : VaultItem
    {
        public DateTime? ItemDeletedAt { get; set; }
        public VaultSharableItemKey ItemKey { get; set; }
        public VaultSharableItemKey[] Keys { get; set; } = Array.Empty<VaultSharableItemKey>();
        public VaultSharableItemKey ActiveItemKey { get; set; }
        public VaultPendingShare[] PendingShares { get; set; } = Array.Empty<VaultPendingShare>();
    }
}
