namespace EvriLix.Data.Models
{
    /// <summary>
    /// The file index's key pair as the tray stores it (JSON) and sends it to the app.
    /// </summary>
    public class IndexKeyPair
    {
        public byte[] PrivateKey { get; }

        public byte[] PublicKey { get; }

        public IndexKeyPair(byte[] privateKey, byte[] publicKey)
        {
            PrivateKey = privateKey;
            PublicKey = publicKey;
        }
    }
}
