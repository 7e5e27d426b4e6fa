using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Reflection;
using Google.Protobuf;
using Melranex.Communication.Grpc.Routing;
using Melranex.Communication.Ipc.Routing.Common;
using Melranex.Communication.Ipc.Routing.Utils;
using Newtonsoft.Json;

namespace Melranex.Communication.Ipc.Routing.Client
{
    /// <summary>
    /// The object behind a client of interface T: each call on T is sent as a routed request
    /// "T:Method" with the JSON arguments, and the response is mapped back to the method's return
    /// type by <see cref="TaskMapper"/>.
    /// </summary>
    public class ClientInterface<T> : DynamicObject
    {
        public ClientInterface(CircuitBreakerIpcClient ipcClient)
        {
            IpcClient = ipcClient;
        }

        public CircuitBreakerIpcClient IpcClient { get; }

        public override bool TryInvokeMember(InvokeMemberBinder binder, object[] args, out object result)
        {
            var method = typeof(T).GetMethods().Concat(typeof(T).GetInterfaces().SelectMany(i => i.GetMethods()))
                .FirstOrDefault(m => m.Name == binder.Name && m.GetParameters().Length == args.Length);
            if (method == null)
            {
                result = null;
                return false;
            }

            var arguments = args.Select(arg => JsonConvert.SerializeObject(arg)).ToArray();
            var request = new RoutableIpcRequest
            {
                Route = typeof(T).FullName + ":" + method.Name,
                Payload = ByteString.CopyFromUtf8(JsonConvert.SerializeObject(new GrpcRequestMessage { Arguments = arguments })),
            };

            var returnType = method.ReturnType;
            if (returnType == typeof(System.Threading.Tasks.Task))
            {
                result = TaskMapper.MapTaskMethod.Value.Invoke(null, new object[] { IpcClient.ExecuteRequestAsync(request), request });
            }
            else if (returnType.IsGenericType && returnType.GetGenericTypeDefinition() == typeof(System.Threading.Tasks.Task<>))
            {
                result = TaskMapper.MapTaskOfTMethod.Value.MakeGenericMethod(returnType.GetGenericArguments()[0])
                    .Invoke(null, new object[] { IpcClient.ExecuteRequestAsync(request), request });
            }
            else
            {
                var response = IpcClient.ExecuteRequest(request);
                TaskMapper.PropagateOfServerException(response);
                result = returnType == typeof(void) ? null : JsonConvert.DeserializeObject(response.Payload.ToStringUtf8(), returnType);
            }

            return true;
        }
    }

    /// <summary>
    /// The object behind a client that calls the same interface on several channels.
    /// </summary>
    public class MultiClientInterface<T> : DynamicObject
    {
        public MultiClientInterface(IEnumerable<CircuitBreakerIpcClient> ipcClients)
        {
            IpcClients = ipcClients.ToList();
        }

        public IReadOnlyList<CircuitBreakerIpcClient> IpcClients { get; }
    }
}
