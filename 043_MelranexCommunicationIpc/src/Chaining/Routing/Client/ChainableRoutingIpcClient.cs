using System;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using Melranex.Communication.Ipc.Annotations;
using Melranex.Communication.Ipc.Chaining.Interfaces;
using Melranex.Communication.Ipc.Core.Data;
using Melranex.Communication.Ipc.Data;
using Melranex.Communication.Ipc.Routing.Common;
using Newtonsoft.Json;

namespace Melranex.Communication.Ipc.Chaining.Routing.Client
{
    /// <summary>
    /// Hands out clients of service interfaces: each call becomes a request routed
    /// "Interface:Method" with the JSON arguments, sent down the client chain; the JSON result
    /// comes back as the method's return value, and an error code as a
    /// <see cref="MelranexClientGrpcException"/>.
    /// </summary>
    public class ChainableRoutingIpcClient
    {
        private static readonly MethodInfo MapResultMethod =
            typeof(ChainableRoutingIpcClient).GetMethod(nameof(MapResult), BindingFlags.NonPublic | BindingFlags.Static);

        private readonly ITransportClient _chain;

        public ChainableRoutingIpcClient(ITransportClient chain)
        {
            _chain = chain;
        }

        public T Get<T>() where T : class
        {
            var proxy = DispatchProxy.Create<T, ClientProxy>();
            ((ClientProxy)(object)proxy).Client = this;
            ((ClientProxy)(object)proxy).InterfaceType = typeof(T);
            return proxy;
        }

        private object Call(Type interfaceType, MethodInfo method, object[] args)
        {
            var request = new IpcRequest
            {
                Method = interfaceType.FullName + ":" + method.Name,
                Payload = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(new GrpcRequestMessage
                {
                    Arguments = (args ?? new object[0]).Select(arg => JsonConvert.SerializeObject(arg)).ToArray(),
                })),
            };

            var returnType = method.ReturnType;
            if (returnType == typeof(Task))
            {
                return CheckAsync(_chain.ExecuteRequestAsync(request));
            }

            if (returnType.IsGenericType && returnType.GetGenericTypeDefinition() == typeof(Task<>))
            {
                return MapResultMethod.MakeGenericMethod(returnType.GetGenericArguments()[0])
                    .Invoke(null, new object[] { _chain.ExecuteRequestAsync(request) });
            }

            var result = Check(_chain.ExecuteRequest(request));
            return returnType == typeof(void) ? null : JsonConvert.DeserializeObject(result, returnType);
        }

        private static string Check(IpcResponse response)
        {
            var text = Encoding.UTF8.GetString(response.Response ?? new byte[0]);
            if (response.ErrorCode != 0)
            {
                throw new MelranexClientGrpcException(text, (ErrorCode)response.ErrorCode);
            }

            return text;
        }

        private static async Task CheckAsync(Task<IpcResponse> response)
        {
            Check(await response);
        }

        private static async Task<T> MapResult<T>(Task<IpcResponse> response)
        {
            return JsonConvert.DeserializeObject<T>(Check(await response));
        }

        /// <summary>
        /// The generated implementation of a service interface; public for the proxy generator.
        /// </summary>
        public class ClientProxy : DispatchProxy
        {
            internal ChainableRoutingIpcClient Client { get; set; }

            internal Type InterfaceType { get; set; }

            protected override object Invoke(MethodInfo targetMethod, object[] args)
            {
                return Client.Call(InterfaceType, targetMethod, args);
            }
        }
    }
}
