using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using Melranex.Communication.Ipc.Annotations;
using Melranex.Communication.Ipc.Chaining.Abstract;
using Melranex.Communication.Ipc.Chaining.Encryption.Interfaces;
using Melranex.Communication.Ipc.Core;
using Melranex.Communication.Ipc.Core.Data;
using Melranex.Communication.Ipc.Core.Utils;
using Melranex.Communication.Ipc.Data;

namespace Melranex.Communication.Ipc.Chaining.Encryption.Interceptors
{
    /// <summary>
    /// Encrypts each request payload with the session key (AES-CBC, a new IV each time, sent in
    /// the "Session" and "Iv" headers) and decrypts the response. A server that no longer knows the
    /// session gets one new key exchange and the request again.
    /// </summary>
    public class AesCbcEncryptionClientInterceptor : ClientInterceptorBase
    {
        private readonly Lazy<IClientSessionManager> _sessionManager;

        public AesCbcEncryptionClientInterceptor(Func<IClientSessionManager> sessionManagerFactory)
        {
            _sessionManager = new Lazy<IClientSessionManager>(sessionManagerFactory);
        }

        public override IpcResponse ExecuteRequest(IpcRequest request)
        {
            var session = _sessionManager.Value.GetSession();
            var response = base.ExecuteRequest(Encrypt(request, session));
            if (response.ErrorCode == (int)ErrorCode.SessionNotFound)
            {
                _sessionManager.Value.Reset();
                session = _sessionManager.Value.GetSession();
                response = base.ExecuteRequest(Encrypt(request, session));
            }

            return Decrypt(response, session);
        }

        public override async Task<IpcResponse> ExecuteRequestAsync(IpcRequest request)
        {
            var session = await Task.Run(() => _sessionManager.Value.GetSession());
            var response = await base.ExecuteRequestAsync(Encrypt(request, session));
            if (response.ErrorCode == (int)ErrorCode.SessionNotFound)
            {
                _sessionManager.Value.Reset();
                session = await Task.Run(() => _sessionManager.Value.GetSession());
                response = await base.ExecuteRequestAsync(Encrypt(request, session));
            }

            return Decrypt(response, session);
        }

        private static IpcRequest Encrypt(IpcRequest request, RpcSession session)
        {
            if (!session.EncryptData(request.Payload, out var iv, out var encrypted))
            {
                throw new MelranexClientGrpcException("Unable to encrypt request.", ErrorCode.PayloadEncryptionFailed);
            }

            var headers = new Dictionary<string, string>(request.Headers)
            {
                [KeyExchange.SessionHeader] = Base64Url.Encode(session.Token.ToByteArray()),
                [KeyExchange.IvHeader] = Base64Url.Encode(iv),
            };
            return new IpcRequest { Method = request.Method, Headers = headers, Payload = encrypted };
        }

        private static IpcResponse Decrypt(IpcResponse response, RpcSession session)
        {
            if (!response.Headers.TryGetValue(KeyExchange.IvHeader, out var iv))
            {
                return response;
            }

            if (!session.DecryptData(response.Response, Base64Url.Decode(iv), out var decrypted))
            {
                throw new MelranexClientGrpcException("Unable to decrypt response.", ErrorCode.GrpcCommunicationFailed);
            }

            response.Headers.Remove(KeyExchange.IvHeader);
            response.Response = decrypted;
            return response;
        }
    }

    /// <summary>
    /// Answers key exchanges, decrypts requests that carry a session and encrypts their responses;
    /// requests without the session headers pass unchanged.
    /// </summary>
    public class AesCbcEncryptionServerInterceptor : ServerInterceptorBase
    {
        private readonly IServerSessionManager _sessionManager;

        public AesCbcEncryptionServerInterceptor(IServerSessionManager sessionManager)
        {
            _sessionManager = sessionManager;
        }

        public override IpcResponse ExecuteRequest(IpcRequest request)
        {
            return ExecuteRequestAsync(request).GetAwaiter().GetResult();
        }

        public override async Task<IpcResponse> ExecuteRequestAsync(IpcRequest request)
        {
            if (request.Method == KeyExchange.Method)
            {
                var newSession = _sessionManager.CreateSession(request.Payload);
                return new IpcResponse
                {
                    Response = newSession.PublicKey,
                    Headers = { [KeyExchange.SessionHeader] = Base64Url.Encode(newSession.Token.ToByteArray()) },
                };
            }

            if (!request.Headers.TryGetValue(KeyExchange.SessionHeader, out var token) ||
                !request.Headers.TryGetValue(KeyExchange.IvHeader, out var iv))
            {
                return await base.ExecuteRequestAsync(request);
            }

            var session = _sessionManager.GetSession(Base64Url.Decode(token));
            if (session == null)
            {
                return Error(ErrorCode.SessionNotFound, "Specified session not found.");
            }

            if (!session.DecryptData(request.Payload, Base64Url.Decode(iv), out var decrypted))
            {
                return Error(ErrorCode.GrpcCommunicationFailed, "Unable to decrypt request.");
            }

            var headers = new Dictionary<string, string>(request.Headers);
            headers.Remove(KeyExchange.SessionHeader);
            headers.Remove(KeyExchange.IvHeader);
            var response = await base.ExecuteRequestAsync(new IpcRequest { Method = request.Method, Headers = headers, Payload = decrypted });

            if (!session.EncryptData(response.Response, out var responseIv, out var encrypted))
            {
                return Error(ErrorCode.PayloadEncryptionFailed, "Unable to encrypt response.");
            }

            response.Headers[KeyExchange.IvHeader] = Base64Url.Encode(responseIv);
            response.Response = encrypted;
            return response;
        }

        private static IpcResponse Error(ErrorCode code, string message)
        {
            return new IpcResponse { ErrorCode = (int)code, Response = Encoding.UTF8.GetBytes(message) };
        }
    }
}
