using System;
using System.Collections.Concurrent;
using System.Security.Cryptography;
using Google.Protobuf;
using Melranex.Communication.Ipc.Chaining.Encryption.Interfaces;
using Melranex.Communication.Ipc.Chaining.Interfaces;
using Melranex.Communication.Ipc.Core;
using Melranex.Communication.Ipc.Core.Data;
using Melranex.Communication.Ipc.Core.Utils;

namespace Melranex.Communication.Ipc.Chaining.Encryption
{
    internal static class KeyExchange
    {
        /// <summary>
        /// The route of the key exchange request, which the server's encryption interceptor answers
        /// itself: the payload is the client's public key, the answer the server's, with the token
        /// in a "Session" header.
        /// </summary>
        public const string Method = "$KeyExchange";

        public const string SessionHeader = "Session";
        public const string IvHeader = "Iv";
    }

    public class ServerSessionManager : IServerSessionManager
    {
        private readonly ConcurrentDictionary<ByteString, RpcSession> _sessions = new ConcurrentDictionary<ByteString, RpcSession>();

        public RpcSession CreateSession(byte[] clientPublicKey)
        {
            using (var serverKey = ECDiffieHellman.Create(ECCurve.NamedCurves.nistP256))
            {
                var session = RpcSession.Create(serverKey, clientPublicKey, ByteString.CopyFrom(RandomNumberGenerator.GetBytes(16)));
                _sessions[session.Token] = session;
                return session;
            }
        }

        public RpcSession GetSession(byte[] sessionToken)
        {
            if (sessionToken == null)
            {
                return null;
            }

            return _sessions.TryGetValue(ByteString.CopyFrom(sessionToken), out var session) ? session : null;
        }

        public void Clear()
        {
            _sessions.Clear();
        }
    }

    /// <summary>
    /// Exchanges keys with the server through the transport on first use and keeps the session.
    /// </summary>
    public class ClientSessionManager : IClientSessionManager
    {
        private readonly Func<ITransportClient> _transport;
        private readonly object _lock = new object();
        private RpcSession _session;

        public ClientSessionManager(Func<ITransportClient> transport)
        {
            _transport = transport;
        }

        public RpcSession GetSession()
        {
            lock (_lock)
            {
                if (_session != null)
                {
                    return _session;
                }

                using (var clientKey = ECDiffieHellman.Create(ECCurve.NamedCurves.nistP256))
                {
                    var response = _transport().ExecuteRequest(new IpcRequest
                    {
                        Method = KeyExchange.Method,
                        Payload = clientKey.ExportSubjectPublicKeyInfo(),
                    });
                    if (response.ErrorCode != 0 || !response.Headers.TryGetValue(KeyExchange.SessionHeader, out var token))
                    {
                        throw new CryptographicException($"The session key exchange failed with code {response.ErrorCode}.");
                    }

                    _session = RpcSession.Create(clientKey, response.Response, ByteString.CopyFrom(Base64Url.Decode(token)));
                    return _session;
                }
            }
        }

        public void Reset()
        {
            lock (_lock)
            {
                _session = null;
            }
        }
    }

    public class ClientSessionManagerBuilder
    {
        private Func<ITransportClient> _transport;

        public ClientSessionManagerBuilder Terminate(Func<ITransportClient> transport)
        {
            _transport = transport;
            return this;
        }

        public IClientSessionManager Build()
        {
            return new ClientSessionManager(_transport ?? throw new InvalidOperationException("The session manager has no transport: call Terminate before Build."));
        }
    }
}
