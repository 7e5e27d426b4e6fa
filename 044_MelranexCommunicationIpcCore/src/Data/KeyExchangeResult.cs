namespace Melranex.Communication.Ipc.Core.Data
{
    /// <summary>
    /// What the other process answers to a session key exchange: its public key and the token
    /// that names the session in later messages.
    /// </summary>
    public class KeyExchangeResult
    {
        public byte[] ServerPublicKey { get; set; }

        public byte[] SessionToken { get; set; }
    }
}
