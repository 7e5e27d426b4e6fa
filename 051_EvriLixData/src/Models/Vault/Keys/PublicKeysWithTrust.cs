using System;

namespace EvriLix.Data.Models.Vault.Keys
{
    /// <summary>
    /// A recipient's public identity key, looked up by e-mail before sharing with them, with the public keys of the
    /// recipient's root folder when they have one (their share keys are then sealed to those).
    /// </summary>
    public class PublicKeysWithTrust
    {
        public Guid IdentityId { get; set; }
        public Guid IdentityKeyId { get; set; }
        public string Email { get; set; }
        public byte[] PublicKey { get; set; }
        public string Version { get; set; }
        public RootFolderPublicKeys RootFolder { get; set; }
    }

    /// <summary>
    /// The item id and the two public keys of a recipient's root folder.
    /// </summary>
    public class RootFolderPublicKeys
    {
        public Guid ItemId { get; set; }
        public byte[] PublicKey { get; set; }
        public byte[] SecretPublicKey { get; set; }
    }
}
