using System;
using EvriLix.Data.Enums;

namespace EvriLix.Data.Models.Vault
{
    /// <summary>
    /// A share of an item to an e-mail address without an account, waiting until its receiver
    /// joins: the address, the identity key it was made under, its rights, and when it was
    /// withdrawn, if it was.
    /// </summary>
    public class VaultPendingShare
    {
        public Guid IdentityKeyId { get; set; }
        public string Email { get; set; }
        public AclEnum[] Acls { get; set; } = Array.Empty<AclEnum>();
        public DateTime? DeletedAt { get; set; }
    }
}
