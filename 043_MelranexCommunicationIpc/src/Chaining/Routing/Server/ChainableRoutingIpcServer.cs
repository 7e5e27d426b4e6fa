using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using Melranex.Communication.Ipc.Annotations;
using Melranex.Communication.Ipc.Chaining.Interfaces;
using Melranex.Communication.Ipc.Core.Data;
using Melranex.Communication.Ipc.Data;
using Melranex.Communication.Ipc.Routing.Common;
using Melranex.Communication.Ipc.Routing.Server;
using Newtonsoft.Json;

namespace Melranex.Communication.Ipc.Chaining.Routing.Server
{
    /// <summary>
    /// The end of the server chain: routes each "Interface:Method" request to the service
    /// registered for that interface and answers with the JSON result, or with an error code and
    /// its message.
    /// </summary>
    public class ChainableRoutingIpcServer : IServer
    {
        private readonly Dictionary<string, CachedImplementor> _implementors = new Dictionary<string, CachedImplementor>();

        public ChainableRoutingIpcServer(IEnumerable<IGrpcServiceBuilder> builders, string capabilities)
        {
            Capabilities = capabilities;
            foreach (var builder in builders)
            {
                foreach (var interfaceType in builder.GetType().GetInterfaces())
                {
                    if (interfaceType.IsGenericType && interfaceType.GetGenericTypeDefinition() == typeof(IGrpcService<>))
                    {
                        var serviceType = interfaceType.GetGenericArguments()[0];
                        GrpcRoutedValidators.IsCompatibleGrpcServerImplementation(serviceType, builder);
                        _implementors[serviceType.FullName] = new CachedImplementor(builder);
                    }
                }
            }

            // A class registered as a served type is routed by each service interface it
            // implements, as MelranexGrpcServerRouter.RegisterService<TInterface> routes one; an
            // IGrpcService<T> above keeps its route.
            foreach (var served in builders.OfType<ServedType>())
            {
                var implementor = new CachedImplementor(served.Instance);
                foreach (var interfaceType in served.Instance.GetType().GetInterfaces())
                {
                    if (!typeof(IGrpcServiceBuilder).IsAssignableFrom(interfaceType))
                    {
                        _implementors.TryAdd(interfaceType.FullName, implementor);
                    }
                }
            }
        }

        public string Capabilities { get; }

        public IpcResponse ExecuteRequest(IpcRequest request)
        {
            return ExecuteRequestAsync(request).GetAwaiter().GetResult();
        }

        public async Task<IpcResponse> ExecuteRequestAsync(IpcRequest request)
        {
            try
            {
                var route = request.Method.Split(':');
                if (route.Length != 2 || !_implementors.TryGetValue(route[0], out var implementor))
                {
                    throw new MelranexClientGrpcException(
                        $"Route '{request.Method}' is NOT IMPLEMENTED on server '{Capabilities}'", ErrorCode.GrpcServerConstructRoutingFailed);
                }

                var message = JsonConvert.DeserializeObject<GrpcRequestMessage>(Encoding.UTF8.GetString(request.Payload));
                var result = implementor.Invoke(message, route[1]);
                if (result is Task task)
                {
                    await task;
                    result = task.GetType().GetProperty("Result")?.GetValue(task);
                }

                return new IpcResponse { Response = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(result)) };
            }
            catch (Exception ex)
            {
                var error = ex is TargetInvocationException && ex.InnerException != null ? ex.InnerException : ex;
                var code = error is MelranexClientGrpcException grpcException ? grpcException.Code : ErrorCode.GrpcServerRoutingFailed;
                return new IpcResponse
                {
                    ErrorCode = (int)code,
                    Response = Encoding.UTF8.GetBytes(error is MelranexClientGrpcException ? error.Message : $"{error.GetType().FullName}:'{error.Message}'"),
                };
            }
        }
    }

    /// <summary>
    /// What the routing server is handed for a class registered with RegisterGrpcServiceType:
    /// the process's one instance of it.
    /// </summary>
    public sealed class ServedType : IGrpcServiceBuilder
    {
        public ServedType(object instance)
        {
            Instance = instance;
        }

        public object Instance { get; }
    }
}
