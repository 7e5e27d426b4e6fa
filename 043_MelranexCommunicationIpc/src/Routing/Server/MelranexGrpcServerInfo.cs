namespace Melranex.Communication.Ipc.Routing.Server {
    #region

    using System.Linq;
    using System.Threading.Tasks;

    using Melranex.Communication.Ipc.Annotations;
    using Melranex.Communication.Ipc.Core;
    using Melranex.Communication.Ipc.Core.Utils;
    using Melranex.Communication.Ipc.Data;
    using Melranex.Communication.Ipc.Utils;

    #endregion

    /// <summary>
    ///     public server info.
    /// </summary>
    internal class MelranexGrpcServerInfo : IGrpcService<IMelranexGrpcServerInfo>, IGrpcServiceBuilder, IMelranexGrpcServerInfo {
        /// <summary>
        ///     The melranex grpc server router.
        /// </summary>
        private readonly MelranexGrpcServerRouter _melranexGrpcServerRouter;

        /// <summary>
        ///     The return ping response.
        /// </summary>
        private const string ReturnPingResponse = "Pong";


        /// <summary>
        ///     Gets or sets the capabilities.
        /// </summary>
        public string Capabilities { get; set; } = string.Empty;

        /// <summary>
        ///     Initializes a new instance of the <see cref="MelranexGrpcServerInfo" /> class.
        /// </summary>
        /// <param name="melranexGrpcServerRouter">
        ///     The melranex grpc server router.
        /// </param>
        public MelranexGrpcServerInfo(MelranexGrpcServerRouter melranexGrpcServerRouter) {
            this._melranexGrpcServerRouter = melranexGrpcServerRouter;
        }

        /// <summary>
        ///     The ping.
        /// </summary>
        /// <returns>
        ///     The
        ///     <see>
        ///         <cref>string</cref>
        ///     </see>
        ///     .
        /// </returns>
        public Task<string> Ping() {
            return Task.FromResult(ReturnPingResponse);
        }

        /// <summary>
        /// The Get capabilities.
        /// </summary>
        public async Task<string> GetCapabilities() {
            return await Task.FromResult(this.Capabilities);
        }


        /// <summary>
        ///     The implemented interfaces.
        /// </summary>
        /// <returns>
        ///     The
        ///     <see>
        ///         <cref>string[]</cref>
        ///     </see>
        ///     .
        /// </returns>
        public Task<string[]> ImplementedInterfaces() {
            // Lists the router's registered implementor keys at the moment of the call.
            return Task.FromResult(this._melranexGrpcServerRouter.Implementors.Keys.ToArray());
        }

        /// <summary>
        ///     The exchange keys.
        /// </summary>
        /// <param name="clientPublicKey">
        ///     The client public key.
        /// </param>
        /// <returns>
        ///     The
        ///     <see cref="GrpcKeyExchangeResponse" />
        ///     .
        /// </returns>
        public Task<GrpcKeyExchangeResponse> ExchangeKeysAsync(byte[] clientPublicKey) {
            // Runs the exchange on the thread pool so the key work does not block the caller's
            // thread.
            return Task.Run(() => this.ExchangeKeys(clientPublicKey));
        }

        /// <summary>
        ///     The exchange keys. Implementation of the interface rpc call ExchangeKey.
        /// </summary>
        /// <param name="clientPublicKey">
        ///     The client public key.
        /// </param>
        /// <returns>
        ///     The
        ///     <see cref="GrpcKeyExchangeResponse" />
        ///     .
        /// </returns>
        public GrpcKeyExchangeResponse ExchangeKeys(byte[] clientPublicKey) {
            RpcSession session = this._melranexGrpcServerRouter.ExchangeKeys(clientPublicKey);
            // A null session from the router is reported as a wrong session token, not thrown.
            if (session == null) {
                return new GrpcKeyExchangeResponse
                {
                    ErrorCode = (int)ErrorCode.WrongSessionToken,
                    ErrorDetails = ErrorCode.WrongSessionToken.GetDescription()
                };
            }

            // The token is sent as raw GUID bytes, while IsSessionValid receives it back as
            // URL-safe Base64 text.
            return new GrpcKeyExchangeResponse {
                ServerPublicKey = session.PublicKey,
                                    SessionToken = session.Token.ToByteArray()
            };
        }

        /// <summary>
        /// Checks, if throw the provided security token there is an active session conected to it.
        /// </summary>
        /// <param name="sessionToken">The session security token encoded in a string according to the <see href="https://tools.ietf.org/html/rfc4648#page-7">'Base64 Encoding with URL and Filename Safe Alphabet'</see>.</param>
        /// <returns>A bool to whether there is a valid session belonging to the sessionToken.</returns>
        public bool IsSessionValid(string sessionToken)
        {
            // The token must be URL-safe Base64. The decoded bytes are checked against the
            // router's active sessions.
            var sessionTokenBytes = Base64Url.Decode(sessionToken);
            return this._melranexGrpcServerRouter.IsSessionValid(sessionTokenBytes);
        }
    }
}
