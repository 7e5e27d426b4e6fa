/*
 * Serves the methods of registered interface implementations over one named IPC channel.
 * Implementors are stored by interface full name, either from builders at construction or later
 * through `RegisterService`. Each is validated before it is stored. The router always registers
 * its own server-info object as a service too. Each incoming request follows the same path: its
 * route "Interface:Method" picks the implementor and method, and its payload is optionally
 * decrypted and decompressed, then read as JSON arguments. The method result is awaited if it is a
 * Task and serialized to JSON, then sent back encrypted when the request came through a session.
 * Every exception is turned into an error response instead of being thrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading.Tasks;
using Melranex.Communication.Grpc.Routing;
using Melranex.Communication.Ipc.Annotations;
using Melranex.Communication.Ipc.Data;
using Melranex.Communication.Ipc.Core.Logging;
using Melranex.Communication.Ipc.Annotations.Utilities;
using Melranex.Communication.Ipc.Core.Utils;
using Melranex.Communication.Ipc.Internal;
using Melranex.Communication.Ipc.Routing.Common;
using Newtonsoft.Json;

#nullable enable

namespace Melranex.Communication.Ipc.Routing.Server
{
    public class MelranexGrpcServerRouter : IDisposable
    {
        /// <summary>
        /// Key is the interface's full type name, which must match the part of a request route
        /// before the colon. Registering the same interface again replaces the earlier entry.
        /// </summary>
        public Dictionary<string, CachedImplementor> Implementors { get; } = new Dictionary<string, CachedImplementor>();
        
        /// <summary>
        /// These fields are assigned in `RegisterChannel`, which every constructor calls.
        /// </summary>
        private string _channel = null!;
        private RoutingIpcServer _server = null!;
        private MelranexGrpcServerInfo _serverInfo = null!;

        public MelranexGrpcServerRouter(string channel,
                                    string capabilities,
                                    IEnumerable<IGrpcServiceBuilder> builders)
        {
            // Builders are registered before the channel and server are created. A builder that
            // fails validation throws before any channel is added.
            BuildImplementors(builders);
            RegisterChannel(channel, capabilities);
        }
        
        public MelranexGrpcServerRouter(string channel)
        {
            RegisterChannel(channel);
        }

        private void RegisterChannel(string channel, string capabilities = "")
        {
            _channel = channel;
            // `_serverInfo` must exist before `Capabilities` is assigned, because the property
            // reads and writes through it.
            _serverInfo = new MelranexGrpcServerInfo(this);
            // Blank or whitespace capabilities fall back to the channel name. For example, channel
            // "svc" with "" gives "svc".
            Capabilities = string.IsNullOrWhiteSpace(capabilities) ? channel : capabilities;
            
            RegisterServiceFromBuilder(_serverInfo);
            _server = new RoutingIpcServer(channel)
            {
                OnExecuteRequest = OnExecuteRequest
            };
            // Runs after the server exists and its request callback is set.
            ChannelUtilities.SelfAddChannel(channel);
        }
        
        public string Capabilities
        {
            get => _serverInfo.Capabilities;
            set => _serverInfo.Capabilities = value;
        }

        internal Core.RpcSession? ExchangeKeys(byte[] clientPublicKey)
        {
            return _server.CreateNewSession(clientPublicKey);
        }

        internal bool IsSessionValid(byte[] sessionToken)
        {
            return _server.IsSessionValid(sessionToken);
        }

        private void BuildImplementors(IEnumerable<IGrpcServiceBuilder> builders)
        {
            foreach (var builder in builders)
            {
                RegisterServiceFromBuilder(builder);
            }
        }

        /// <summary>
        /// Registers the builder once for each `IGrpcService&lt;T&gt;` it implements, under `T`'s
        /// full name. The builder itself must implement `T`, and it is the object that serves the
        /// calls.
        /// </summary>
        private void RegisterServiceFromBuilder(IGrpcServiceBuilder grpcServiceBuilder)
        {
            var implementorType = grpcServiceBuilder.GetType();
            var interfaceTypes = implementorType.GetInterfaces();
            var genericType = typeof(IGrpcService<>);

            foreach (var interfaceType in interfaceTypes)
            {
                if (interfaceType.IsGenericType && interfaceType.GetGenericTypeDefinition() == genericType)
                {
                    var concreteType = interfaceType.GetGenericArguments()[0];
                    if (!concreteType.IsAssignableFrom(implementorType))
                    {
                        throw new Exception(
                            $"Builder of type `{implementorType.FullName}` does not implement interface `{concreteType.FullName}`.");
                    }

                    GrpcRoutedValidators.IsCompatibleGrpcServerImplementation(concreteType, grpcServiceBuilder);

                    IpcLogger.GetLogger(this).Debug(
                        $"Registering routing service implementor for `{concreteType.FullName}` from builder.");
                    Implementors[concreteType.FullName!] = new CachedImplementor(grpcServiceBuilder);
                }
            }
        }

        private static async Task<string?> ExtractValueOfTaskOfT(Task task)
        {
            // Awaiting rethrows the task's exception, and `OnExecuteRequest` turns it into an
            // error response.
            await task;                                          // await operates on Task only!
            PropertyInfo? pi = task.GetType().GetProperty("Result"); // Task<T>.Result extraction 

            // The value of `Result` is read through reflection because `T` is not known at compile
            // time. If the runtime task type has no `Result` property, the payload is an empty
            // string.
            return pi is null ? string.Empty : JsonConvert.SerializeObject(pi.GetValue(task, null));
        }

        private static (string, string) MethodPathParse(string methodPath)
        {
            // "Ns.IFoo:Get" gives ("Ns.IFoo", "Get"). A route without a colon throws
            // IndexOutOfRangeException, which becomes a routing-failed response, and text after a
            // second colon is ignored.
            var pathComponents = methodPath.Split(':');
            return (pathComponents[0], pathComponents[1]);
        }
        
        private async Task<RoutableIpcResponse> OnExecuteRequest(RoutableIpcRequest ipcRequest)
        {
            try
            {
                GrpcRequestMessage? grpcRequestMessage = null;
                CachedImplementor implementor = null!;
                (string iface, string methodName) fullPath = ("", "");
                Core.RpcSession? session = null;

                // Decoding, session lookup, route parsing and implementor lookup run inside
                // `IpcGil.Run`. The method invocation and the await below run outside it.
                IpcGil.Run(() =>
                {
                    grpcRequestMessage = GetRequestMessage(ipcRequest, out session);
                    fullPath = MethodPathParse(ipcRequest.Route);
                    implementor = GetImplementor(fullPath.iface);
                });

                // A null `grpcRequestMessage` here is passed on as it stands.
                var resultData = implementor.Invoke(grpcRequestMessage, fullPath.methodName);
                var resultValue = await GetResultValue(resultData);
                
                grpcRequestMessage!.Arguments.LogCallOnMethodWithResult(fullPath.iface, fullPath.methodName, resultValue, false);
                
                // A session is set only when the request carried both Session and Iv headers, so
                // only encrypted requests get encrypted replies.
                if (session != null)
                {
                    return GetEncryptedResponse(resultValue, session);
                }

                return new RoutableIpcResponse()
                {
                    Payload = resultValue.ToGrpcBytes(),
                    Code = (int)ErrorCode.Ok
                };
            }
            catch (TargetInvocationException tie)
            {
                // Reflection wraps the target method's exception in TargetInvocationException, so
                // the inner one is reported instead. Its static type is Exception, so the general
                // overload is chosen and the code becomes GrpcServerRoutingFailed, even when the
                // inner exception is a MelranexClientGrpcException.
                return WrapException(tie?.InnerException ?? tie)!;
            }
            catch (MelranexClientGrpcException nex)
            {
                return WrapException(nex)!;
            }
            catch (Exception ex)
            {
                return WrapException(ex)!;
            }
        }
        
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private GrpcRequestMessage GetRequestMessage(RoutableIpcRequest ipcRequest, out Core.RpcSession? session)
        {
            session = null!;
            // Decryption happens before decompression, so a payload that uses both must have been
            // compressed first and then encrypted.
            var bytesPayload = ipcRequest.Payload.ToByteArray();
            
            // Other headers can follow "Session" and "Iv"; using TryGetValue() in a flow like this allows them to be easily ignored.
            var decodedHeaders = ipcRequest.Headers.ToArray().GetHeadersAsDict();
            // Both headers are needed to decrypt. A Session header without an Iv is not used here
            // and is still removed below, so the payload is read as plain bytes.
            if (decodedHeaders.TryGetValue("Session", out var sessionHeader) &&
                decodedHeaders.TryGetValue("Iv", out var ivHeader))
            {
                bytesPayload = DecryptPayload(bytesPayload, sessionHeader, ivHeader, out session);
            }

            var decodedHeadersWithoutSessionAndIv = RemoveEncryptionHeaders(decodedHeaders);
            bytesPayload = HandleHeaders(bytesPayload, decodedHeadersWithoutSessionAndIv);
            
            // The resulting bytes must be UTF-8 JSON for a GrpcRequestMessage, with the arguments
            // already encoded as strings.
            return JsonConvert.DeserializeObject<GrpcRequestMessage>(Encoding.UTF8.GetString(bytesPayload))!;
        }
        
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private CachedImplementor GetImplementor(string interfaceName)
        {
            // Raised when no implementor is stored under that name, including when the route's
            // interface part is misspelled or empty.
            if (!Implementors.TryGetValue(interfaceName, out var serviceImpl))
            {
                throw new MelranexClientGrpcException(
                    $"Interface: '{interfaceName}' is NOT IMPLEMENTED on server", ErrorCode.GrpcServerConstructRoutingFailed);
            }
            return serviceImpl;
        }
        
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private Task<string?> GetResultValue(object? resultData)
        {
            // resultData is a Task<GenericTypeA>, therefore,
            // to properly serialize it, concrete generic type
            // must be extracted and type of GenericTypeA analyzed: 
            if (resultData is Task task)
            {
                return ExtractValueOfTaskOfT(task);
            }
            
            // resultData is not a Task => it can be serialized right away: 
            return JsonConvert.SerializeObject(resultData).AsTask();
        }
        
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private byte[] DecryptPayload(byte[] bytesPayload, string sessionToken, string ivString, out Core.RpcSession? session)
        {
            // Both header values are Base64Url text. The session token is looked up in the
            // server's sessions, and the session found is returned through `session` so the reply
            // can be encrypted with it.
            var sessionTokenBytes = Base64Url.Decode(sessionToken);
            var iv = Base64Url.Decode(ivString);

            session = _server.GetSession(sessionTokenBytes);
            if (session == null)
            {
                IpcLogger.GetLogger(this).Error("Specified session not found.");
                throw new MelranexClientGrpcException("Specified session not found.", ErrorCode.SessionNotFound);
            }

            if (iv == null)
            {
                IpcLogger.GetLogger(this).Error($"No IV given despite headers present.");
                throw new MelranexClientGrpcException(
                    "Unable to decrypt response: no IV given despite headers present.",
                    ErrorCode.GrpcCommunicationFailed);
            }

            // The decoded IV must be exactly 16 bytes. For example, a 12-byte IV is logged with
            // its encoded text and rejected.
            if (iv.Length != 128 / 8)
            {
                IpcLogger.GetLogger(this).Error(
                    $"Invalid IV length. Expected {128 / 8}, received {iv.Length}, IV: `{ivString}`.");
                throw new MelranexClientGrpcException(
                    "Unable to decrypt response: invalid IV length.",
                    ErrorCode.GrpcCommunicationFailed);
            }

            if (!session.DecryptData(bytesPayload, iv, out var decryptedPayload))
            {
                IpcLogger.GetLogger(this).Error("Unable to decrypt request with given session.");
                throw new MelranexClientGrpcException(
                    "Unable to decrypt request.",
                    ErrorCode.GrpcCommunicationFailed);
            }

            return decryptedPayload;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private RoutableIpcResponse GetEncryptedResponse(string resultValue, Core.RpcSession session)
        {
            var bytesResultValue = Encoding.UTF8.GetBytes(resultValue);
            // The session returns a fresh IV together with the ciphertext. The client needs that
            // IV to decrypt the reply.
            if (!session.EncryptData(bytesResultValue, out var iv, out var encryptedValue))
            {
                IpcLogger.GetLogger(this).Error("Unable to encrypt response with given session.");
                
                throw new MelranexClientGrpcException(
                    "Unable to encrypt response.",
                    ErrorCode.PayloadEncryptionFailed);
            }
            
            var encodedIv = Base64Url.Encode(iv);
            // The reply carries only an Iv header and no Session header, since the client already
            // knows its session.
            var resultHeaders = new string[]
            {
                "Iv=" + encodedIv
            };

            var grpcMessage = new RoutableIpcResponse();
            grpcMessage.Headers.Add(resultHeaders);
            grpcMessage.Payload = encryptedValue.BytesToGrpcBytes()!;
            grpcMessage.Code = (int)ErrorCode.Ok;

            return grpcMessage;
        }

        private byte[] HandleHeaders(byte[] bytesPayload, Dictionary<string, string> decodedHeaders)
        {
            // Any header left after Session and Iv are removed, whatever its name or value, makes
            // the payload be treated as compressed.
            if (decodedHeaders.Count == 0)
            {
                return bytesPayload;
            }
            return bytesPayload.Decompress();
        }

        private static Dictionary<string, string> RemoveEncryptionHeaders(Dictionary<string, string> decodedHeaders)
        {
            var normalHeaders = new Dictionary<string, string>();
            foreach (var pair in decodedHeaders)
            {
                if (pair.Key == "Session" || pair.Key == "Iv")
                {
                    continue;
                }
                normalHeaders.Add(pair.Key, pair.Value);
            }

            return normalHeaders;
        }

        /// <summary>
        /// Library errors keep their own error code, and only their message becomes the payload.
        /// </summary>
        private static RoutableIpcResponse? WrapException(MelranexClientGrpcException exception)
        {
            return new RoutableIpcResponse()
            {
                Payload = exception.Message.ToGrpcBytes(),
                Code = (int)exception.Code
            };
        }

        private static RoutableIpcResponse? WrapException(Exception exception)
        {
            var typeName = exception.GetType().FullName;
            var message = exception.Message;
            var stackTrace = exception.StackTrace;
            // For example, InvalidOperationException("boom") gives
            // "System.InvalidOperationException:'boom'.\nStackTrace:\n" followed by the trace.
            var finalMessage = $"{typeName}:'{message}'.\nStackTrace:\n{stackTrace}";

            return new RoutableIpcResponse()
            {
                Payload = finalMessage.ToGrpcBytes(),
                Code = (int)ErrorCode.GrpcServerRoutingFailed
            };
        }

        /// <summary>
        /// If service was not passed during creation of the router - then this methods allows to do it ex post.
        /// </summary>
        /// <param name="instance">Instance of object that needs to be made available in the router.</param>
        /// <typeparam name="TInterface">type to be made available in router.</typeparam>
        public MelranexGrpcServerRouter RegisterService<TInterface>(TInterface instance)
        {
            // Validation and the dictionary write happen together inside `IpcGil.Run`, like the
            // lookup during request handling. An invalid instance throws here and leaves
            // `Implementors` unchanged.
            IpcGil.Run(() =>
            {
                GrpcRoutedValidators.IsCompatibleGrpcServerImplementation(typeof(TInterface), instance!);
                var interfaceName = typeof(TInterface).FullName!;

                IpcLogger.GetLogger(this).Debug($"Registering routing service implementor for `{interfaceName}`");
                Implementors[interfaceName] = new CachedImplementor(instance!);
            });
            
            // Returns the router so several registrations can be chained.
            return this;
        }

        public void Dispose()
        {
            IpcLogger.IpcLog.Debug($"Disposing of `{GetType().Name}` on `{_channel}`");
            // Both the implementors and the server are cleared inside `IpcGil.Run`, so a request
            // being decoded under it cannot see them half torn down.
            IpcGil.Run(() =>
            {
                Implementors.Clear();
                _server.Dispose();
            });
        }
        
        internal void ClearAllSessions()
        {
            IpcLogger.IpcLog.Debug($"Clearing all sessions for `{GetType().Name}` on `{_channel}`");
            _server.ClearAllSessions();
        }
    }
}
