using System;
using EvriLix.Data.Enums;

namespace EvriLix.Data.Models.Vault.Keys
{
    /// <summary>
    /// One holder's key to a shared item: the identity key or the group folder it belongs to, the
    /// share's state and rights, the item's private keys sealed for the holder, and when it was
    /// revoked, if it was; for a receiver's key also the receiver's and sharer's e-mails, and for a
    /// group's key the group's title.
    /// </summary>
    public class VaultSharableItemKey
    {
        public Guid IdentityKeyId { get; set; }
        public Guid? FolderId { get; set; }
        public ItemShareStatus Status { get; set; }
        public AclEnum[] ItemAcls { get; set; } = Array.Empty<AclEnum>();
        public byte[] EncryptedItemPrivateKey { get; set; }
        public byte[] EncryptedSecretPrivateKey { get; set; }
        public DateTime? DeletedAt { get; set; }
        public string Email { get; set; }
        public string SharerEmail { get; set; }
        public string GroupTitle { get; set; }
        public DateTime? UpdatedAt { get; set; }
    }
}
