namespace Melranex.Communication.Ipc.Core
{
    /// <summary>
    /// Answer of the server info service to a key exchange: the server's public key and the
    /// session token, or a non-zero error code with its details.
    /// </summary>
    public class GrpcKeyExchangeResponse
    {
        public int ErrorCode { get; set; }

        public string ErrorDetails { get; set; }

        public byte[] ServerPublicKey { get; set; }

        public byte[] SessionToken { get; set; }
    }
}
