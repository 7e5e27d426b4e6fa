/*
 * Carries an encrypted private key and two signatures as raw bytes.
 */
namespace EvriLix.Infrastructure.Models
{
    public class EncryptedItemKeyModel
    {
        public byte[] EncryptedPrivateKey { get; set; }
        public byte[] ItemSignature { get; set; }
        public byte[] SharerSignature { get; set; }
    }
}
