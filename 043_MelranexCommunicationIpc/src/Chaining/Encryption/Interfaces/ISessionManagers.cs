using Melranex.Communication.Ipc.Core;

namespace Melranex.Communication.Ipc.Chaining.Encryption.Interfaces
{
    /// <summary>
    /// The client's session with the server, set up by a key exchange on first use.
    /// </summary>
    public interface IClientSessionManager
    {
        RpcSession GetSession();

        /// <summary>
        /// Drops the session, so the next call exchanges keys again (the server lost it).
        /// </summary>
        void Reset();
    }

    /// <summary>
    /// The server's sessions, one per client key exchange, found by token.
    /// </summary>
    public interface IServerSessionManager
    {
        RpcSession CreateSession(byte[] clientPublicKey);

        RpcSession GetSession(byte[] sessionToken);
    }
}
