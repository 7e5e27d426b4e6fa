#pragma warning disable 1591, 0612, 3021, 8981
#region Designer generated code

using grpc = global::Grpc.Core;
using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;

namespace Melranex.Communication.Grpc
{
    internal static class BasicIpcService
    {
        /// <summary>
        /// Joined with each method name to form the call path, as in
        /// "/BasicIpcService.BasicIpcService/ExecuteRequest". Client and server must agree on this
        /// exact string. Changing it on one side only makes every call fail as unimplemented.
        /// </summary>
        static readonly string __ServiceName = "BasicIpcService.BasicIpcService";

        /// <summary>
        /// Each marshaller turns a message into protobuf bytes and back. ParseFrom throws on bytes
        /// that are not a valid message of this type, and gRPC reports that as a failed call rather
        /// than passing a partial message on.
        /// </summary>
        static readonly grpc::Marshaller<global::Melranex.Communication.Ipc.Grpc.ECDHPublicKeyRequest> __Marshaller_melranex_communication_ipc_common_ECDHPublicKeyRequest = grpc::Marshallers.Create(r=>global::Google.Protobuf.MessageExtensions.ToByteArray(r), global::Melranex.Communication.Ipc.Grpc.ECDHPublicKeyRequest.Parser.ParseFrom);
        static readonly grpc::Marshaller<global::Melranex.Communication.Ipc.Grpc.ECDHPublicKeyResponse> __Marshaller_melranex_communication_ipc_common_ECDHPublicKeyResponse = grpc::Marshallers.Create(r=>global::Google.Protobuf.MessageExtensions.ToByteArray(r), global::Melranex.Communication.Ipc.Grpc.ECDHPublicKeyResponse.Parser.ParseFrom);
        static readonly grpc::Marshaller<global::Melranex.Communication.Ipc.Grpc.EncryptedRequest> __Marshaller_melranex_communication_ipc_common_EncryptedRequest = grpc::Marshallers.Create(r=>global::Google.Protobuf.MessageExtensions.ToByteArray(r), global::Melranex.Communication.Ipc.Grpc.EncryptedRequest.Parser.ParseFrom);
        static readonly grpc::Marshaller<global::Melranex.Communication.Ipc.Grpc.EncryptedResponse> __Marshaller_melranex_communication_ipc_common_EncryptedResponse = grpc::Marshallers.Create(r=>global::Google.Protobuf.MessageExtensions.ToByteArray(r), global::Melranex.Communication.Ipc.Grpc.EncryptedResponse.Parser.ParseFrom);

        /// <summary>
        /// Both calls are unary: one request message in, one response message out, with no
        /// streaming. The key exchange must finish before ExecuteRequest can use the session it
        /// sets up. That order is kept by the caller, not by this class.
        /// </summary>
        static readonly grpc::Method<global::Melranex.Communication.Ipc.Grpc.ECDHPublicKeyRequest, global::Melranex.Communication.Ipc.Grpc.ECDHPublicKeyResponse> __Method_ExchangeSessionKeys = new grpc::Method<global::Melranex.Communication.Ipc.Grpc.ECDHPublicKeyRequest, global::Melranex.Communication.Ipc.Grpc.ECDHPublicKeyResponse>(
            grpc::MethodType.Unary,
            __ServiceName,
            "ExchangeSessionKeys",
            __Marshaller_melranex_communication_ipc_common_ECDHPublicKeyRequest,
            __Marshaller_melranex_communication_ipc_common_ECDHPublicKeyResponse);

        /// <summary>
        /// The method name string is part of the wire contract, like the service name. The C#
        /// member name can change freely, but this string cannot.
        /// </summary>
        static readonly grpc::Method<global::Melranex.Communication.Ipc.Grpc.EncryptedRequest, global::Melranex.Communication.Ipc.Grpc.EncryptedResponse> __Method_ExecuteRequest = new grpc::Method<global::Melranex.Communication.Ipc.Grpc.EncryptedRequest, global::Melranex.Communication.Ipc.Grpc.EncryptedResponse>(
            grpc::MethodType.Unary,
            __ServiceName,
            "ExecuteRequest",
            __Marshaller_melranex_communication_ipc_common_EncryptedRequest,
            __Marshaller_melranex_communication_ipc_common_EncryptedResponse);

        /// <summary>Service descriptor</summary>
        public static pbr::ServiceDescriptor Descriptor
        {
            // Index 0 relies on this being the first, and here only, service in the reflection
            // descriptor of the proto file. Adding a service ahead of it in that file would make
            // this return the wrong one.
            get { return global::Melranex.Communication.Grpc.BasicIpcServiceReflection.Descriptor.Services[0]; }
        }

        /// <summary>Base class for server-side implementations of BasicIpcService</summary>
        [grpc::BindServiceMethod(typeof(BasicIpcService), "BindService")]
        public abstract class BasicIpcServiceBase
        {
            /// <summary>
            ///     ECDH Session keys exchange between client and server
            /// </summary>
            public virtual global::System.Threading.Tasks.Task<global::Melranex.Communication.Ipc.Grpc.ECDHPublicKeyResponse> ExchangeSessionKeys(global::Melranex.Communication.Ipc.Grpc.ECDHPublicKeyRequest request, grpc::ServerCallContext context)
            {
                // The base returns no result and throws. The client receives
                // StatusCode.Unimplemented until a derived server class overrides this method.
                throw new grpc::RpcException(new grpc::Status(grpc::StatusCode.Unimplemented, ""));
            }

            /// <summary>
            ///     Request encrypted against Diffie-Hellmann session with request/response polymorphism
            /// </summary>
            public virtual global::System.Threading.Tasks.Task<global::Melranex.Communication.Ipc.Grpc.EncryptedResponse> ExecuteRequest(global::Melranex.Communication.Ipc.Grpc.EncryptedRequest request, grpc::ServerCallContext context)
            {
                // Same default as the key exchange. A server that overrides only one of the two
                // calls still answers the other with Unimplemented.
                throw new grpc::RpcException(new grpc::Status(grpc::StatusCode.Unimplemented, ""));
            }
        }

        /// <summary>Client for BasicIpcService</summary>
        public class BasicIpcServiceClient : grpc::ClientBase<BasicIpcServiceClient>
        {
            /// <summary>Creates a new client for BasicIpcService</summary>
            /// <param name="channel">The channel to use to make remote calls.</param>
            public BasicIpcServiceClient(grpc::ChannelBase channel) : base(channel)
            {
            }

            /// <summary>Creates a new client for BasicIpcService that uses a custom <c>CallInvoker</c>.</summary>
            /// <param name="callInvoker">The callInvoker to use to make remote calls.</param>
            public BasicIpcServiceClient(grpc::CallInvoker callInvoker) : base(callInvoker)
            {
            }

            /// <summary>Protected parameterless constructor to allow creation of test doubles.</summary>
            protected BasicIpcServiceClient() : base()
            {
            }

            /// <summary>Protected constructor to allow creation of configured clients.</summary>
            /// <param name="configuration">The client configuration.</param>
            protected BasicIpcServiceClient(ClientBaseConfiguration configuration) : base(configuration)
            {
            }

            /// <summary>
            ///     ECDH Session keys exchange between client and server
            /// </summary>
            /// <param name="request">The request to send to the server.</param>
            /// <param name="headers">The initial metadata to send with the call. This parameter is optional.</param>
            /// <param name="deadline">An optional deadline for the call. The call will be cancelled if deadline is hit.</param>
            /// <param name="cancellationToken">An optional token for canceling the call.</param>
            /// <returns>The response received from the server.</returns>
            public virtual global::Melranex.Communication.Ipc.Grpc.ECDHPublicKeyResponse ExchangeSessionKeys(global::Melranex.Communication.Ipc.Grpc.ECDHPublicKeyRequest request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
            {
                // Only packs the optional arguments into CallOptions. A null deadline means the
                // call has no time limit, so a hung server keeps the caller waiting until the
                // token is cancelled.
                return ExchangeSessionKeys(request, new grpc::CallOptions(headers, deadline, cancellationToken));
            }

            /// <summary>
            ///     ECDH Session keys exchange between client and server
            /// </summary>
            /// <param name="request">The request to send to the server.</param>
            /// <param name="options">The options for the call.</param>
            /// <returns>The response received from the server.</returns>
            public virtual global::Melranex.Communication.Ipc.Grpc.ECDHPublicKeyResponse ExchangeSessionKeys(global::Melranex.Communication.Ipc.Grpc.ECDHPublicKeyRequest request, grpc::CallOptions options)
            {
                // Blocks the calling thread until the response arrives, the deadline passes or the
                // token is cancelled. A non-OK status is thrown as RpcException. The null host
                // argument lets the channel pick the target.
                return CallInvoker.BlockingUnaryCall(__Method_ExchangeSessionKeys, null, options, request);
            }

            /// <summary>
            ///     ECDH Session keys exchange between client and server
            /// </summary>
            /// <param name="request">The request to send to the server.</param>
            /// <param name="headers">The initial metadata to send with the call. This parameter is optional.</param>
            /// <param name="deadline">An optional deadline for the call. The call will be cancelled if deadline is hit.</param>
            /// <param name="cancellationToken">An optional token for canceling the call.</param>
            /// <returns>The call object.</returns>
            public virtual grpc::AsyncUnaryCall<global::Melranex.Communication.Ipc.Grpc.ECDHPublicKeyResponse> ExchangeSessionKeysAsync(global::Melranex.Communication.Ipc.Grpc.ECDHPublicKeyRequest request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
            {
                // Same packing as the blocking overload. Defaults give no headers, no deadline and
                // a token that never cancels.
                return ExchangeSessionKeysAsync(request, new grpc::CallOptions(headers, deadline, cancellationToken));
            }

            /// <summary>
            ///     ECDH Session keys exchange between client and server
            /// </summary>
            /// <param name="request">The request to send to the server.</param>
            /// <param name="options">The options for the call.</param>
            /// <returns>The call object.</returns>
            public virtual grpc::AsyncUnaryCall<global::Melranex.Communication.Ipc.Grpc.ECDHPublicKeyResponse> ExchangeSessionKeysAsync(global::Melranex.Communication.Ipc.Grpc.ECDHPublicKeyRequest request, grpc::CallOptions options)
            {
                // Returns at once. The response, or the RpcException for a failed status, comes
                // through the ResponseAsync task of the returned call object. Dispose it to cancel
                // a call that is no longer wanted.
                return CallInvoker.AsyncUnaryCall(__Method_ExchangeSessionKeys, null, options, request);
            }

            /// <summary>
            ///     Request encrypted against Diffie-Hellmann session with request/response polymorphism
            /// </summary>
            /// <param name="request">The request to send to the server.</param>
            /// <param name="headers">The initial metadata to send with the call. This parameter is optional.</param>
            /// <param name="deadline">An optional deadline for the call. The call will be cancelled if deadline is hit.</param>
            /// <param name="cancellationToken">An optional token for canceling the call.</param>
            /// <returns>The response received from the server.</returns>
            public virtual global::Melranex.Communication.Ipc.Grpc.EncryptedResponse ExecuteRequest(global::Melranex.Communication.Ipc.Grpc.EncryptedRequest request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
            {
                // Forwards to the CallOptions overload. Override that overload rather than this
                // one to change behaviour for both call shapes.
                return ExecuteRequest(request, new grpc::CallOptions(headers, deadline, cancellationToken));
            }

            /// <summary>
            ///     Request encrypted against Diffie-Hellmann session with request/response polymorphism
            /// </summary>
            /// <param name="request">The request to send to the server.</param>
            /// <param name="options">The options for the call.</param>
            /// <returns>The response received from the server.</returns>
            public virtual global::Melranex.Communication.Ipc.Grpc.EncryptedResponse ExecuteRequest(global::Melranex.Communication.Ipc.Grpc.EncryptedRequest request, grpc::CallOptions options)
            {
                // Blocking form of the encrypted call. On a UI or other single-threaded context,
                // prefer the async form so the thread is not held for the round trip.
                return CallInvoker.BlockingUnaryCall(__Method_ExecuteRequest, null, options, request);
            }

            /// <summary>
            ///     Request encrypted against Diffie-Hellmann session with request/response polymorphism
            /// </summary>
            /// <param name="request">The request to send to the server.</param>
            /// <param name="headers">The initial metadata to send with the call. This parameter is optional.</param>
            /// <param name="deadline">An optional deadline for the call. The call will be cancelled if deadline is hit.</param>
            /// <param name="cancellationToken">An optional token for canceling the call.</param>
            /// <returns>The call object.</returns>
            public virtual grpc::AsyncUnaryCall<global::Melranex.Communication.Ipc.Grpc.EncryptedResponse> ExecuteRequestAsync(global::Melranex.Communication.Ipc.Grpc.EncryptedRequest request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
            {
                // Forwards to the CallOptions overload, as the blocking form does.
                return ExecuteRequestAsync(request, new grpc::CallOptions(headers, deadline, cancellationToken));
            }

            /// <summary>
            ///     Request encrypted against Diffie-Hellmann session with request/response polymorphism
            /// </summary>
            /// <param name="request">The request to send to the server.</param>
            /// <param name="options">The options for the call.</param>
            /// <returns>The call object.</returns>
            public virtual grpc::AsyncUnaryCall<global::Melranex.Communication.Ipc.Grpc.EncryptedResponse> ExecuteRequestAsync(global::Melranex.Communication.Ipc.Grpc.EncryptedRequest request, grpc::CallOptions options)
            {
                // Async form of the encrypted call. Headers and status become available from the
                // returned call object once the server sends them.
                return CallInvoker.AsyncUnaryCall(__Method_ExecuteRequest, null, options, request);
            }

            /// <summary>Creates a new instance of client from given <c>ClientBaseConfiguration</c>.</summary>
            protected override BasicIpcServiceClient NewInstance(ClientBaseConfiguration configuration)
            {
                // The base class calls this when it builds a configured copy of the client, for
                // example with a different host or interceptors. A derived client class should
                // override it to return its own type, or configured copies will lose the subclass.
                return new BasicIpcServiceClient(configuration);
            }
        }

        /// <summary>Builds a service definition from the given implementation, ready to be added to a server.</summary>
        /// <param name="serviceImpl">The implementation that handles the calls on the server side.</param>
        public static grpc::ServerServiceDefinition BindService(BasicIpcServiceBase serviceImpl)
        {
            // Unlike the binder overload below, this one has no null check. A null implementation
            // fails while the handler delegates are built, before any method is added.
            return grpc::ServerServiceDefinition.CreateBuilder()
                .AddMethod(__Method_ExchangeSessionKeys, new grpc::UnaryServerMethod<global::Melranex.Communication.Ipc.Grpc.ECDHPublicKeyRequest, global::Melranex.Communication.Ipc.Grpc.ECDHPublicKeyResponse>(serviceImpl.ExchangeSessionKeys))
                .AddMethod(__Method_ExecuteRequest, new grpc::UnaryServerMethod<global::Melranex.Communication.Ipc.Grpc.EncryptedRequest, global::Melranex.Communication.Ipc.Grpc.EncryptedResponse>(serviceImpl.ExecuteRequest))
                .Build();
        }

        /// <summary>Registers the service methods with the given binder.</summary>
        /// <param name="serviceBinder">The binder that receives the service methods.</param>
        /// <param name="serviceImpl">The implementation that handles the calls on the server side.</param>
        public static void BindService(grpc::ServiceBinderBase serviceBinder, BasicIpcServiceBase serviceImpl)
        {
            // Both overloads accept a null implementation here. The binder then still learns each
            // method's name, type and marshallers, but with a null handler, so it can list the
            // service without serving it.
            serviceBinder.AddMethod(__Method_ExchangeSessionKeys, serviceImpl == null ? null : new grpc::UnaryServerMethod<global::Melranex.Communication.Ipc.Grpc.ECDHPublicKeyRequest, global::Melranex.Communication.Ipc.Grpc.ECDHPublicKeyResponse>(serviceImpl.ExchangeSessionKeys));
            // Registration order does not matter to the binder. Each method is found by its full
            // name, not by its position.
            serviceBinder.AddMethod(__Method_ExecuteRequest, serviceImpl == null ? null : new grpc::UnaryServerMethod<global::Melranex.Communication.Ipc.Grpc.EncryptedRequest, global::Melranex.Communication.Ipc.Grpc.EncryptedResponse>(serviceImpl.ExecuteRequest));
        }
    }
}

#endregion Designer generated code
