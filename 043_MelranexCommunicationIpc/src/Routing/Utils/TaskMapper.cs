#region

using System;
using System.Diagnostics.Contracts;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Google.Protobuf;
using Grpc.Core;
using Melranex.Communication.Grpc.Routing;
using Melranex.Communication.Ipc.Annotations;
using Melranex.Communication.Ipc.Data;
using Newtonsoft.Json;

#endregion

namespace Melranex.Communication.Ipc.Routing.Utils {
    /// <summary>
    /// Tasks converter utility class.
    /// </summary>
    public static class TaskMapper {
        /// <summary>
        /// Turns a raw response into an object of the target type. Used by ProcessAndMapTaskOfT in
        /// place of JSON deserialization.
        /// </summary>
        public delegate object TaskMapperProcessor(RoutableIpcResponse response, Type targetType);

        /// <summary>
        /// The map task method reflection info.
        /// </summary>
        public static readonly Lazy<MethodInfo> MapTaskMethod = new Lazy<MethodInfo>(() =>
            typeof(TaskMapper).GetMethods(BindingFlags.NonPublic | BindingFlags.Static)
                .FirstOrDefault(m => m.Name == "MapTask"));

        /// <summary>
        /// The map task of t method reflection info.
        /// </summary>
        public static readonly Lazy<MethodInfo> MapTaskOfTMethod = new Lazy<MethodInfo>(() =>
            typeof(TaskMapper).GetMethods(BindingFlags.NonPublic | BindingFlags.Static)
                .FirstOrDefault(m => m.Name == "MapTaskOfT"));

        /// <summary>
        /// The process and map task of t method reflection info.
        /// </summary>
        public static readonly Lazy<MethodInfo> ProcessAndMapTaskOfTMethod = new Lazy<MethodInfo>(() =>
            typeof(TaskMapper).GetMethods(BindingFlags.NonPublic | BindingFlags.Static)
                .FirstOrDefault(m => m.Name == "ProcessAndMapTaskOfT"));

        /// <summary>
        /// Propagates the server exception.
        /// </summary>
        /// <param name="response">The response.</param>
        public static void PropagateOfServerException(RoutableIpcResponse response) {
            // Any non-zero code is an error. The payload then holds the error description as UTF-8
            // text, not a result.
            if (response.Code != 0) {
                var descException = response.Payload.ToStringUtf8();
                throw new MelranexClientGrpcException(descException, (ErrorCode)response.Code);
            }
        }

        /// <summary>
        /// Gets the rpc result of task.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="basicMessage">The basic message.</param>
        /// <returns>the result of the task.</returns>
        private static async Task<RoutableIpcResponse> GetRpcResultOfTask(
            Task<RoutableIpcResponse> value,
            RoutableIpcRequest basicMessage) {
            RoutableIpcResponse result;
            try {
                result = await value;
            }
            catch (MelranexClientGrpcException) {
                // Propagate MelranexClientGrpcException exception
                throw;
            }
            catch (RpcException ex) when (ex.Status.StatusCode == StatusCode.Unavailable) {
                // The gRPC client cannot transmit the request do to the server being unavailable.
                throw new MelranexClientGrpcException(
                    MelranexGrpcExceptionFormatted(basicMessage, ex),
                    ErrorCode.ChannelNameMissing);
            }
            catch (Exception ex) {
                // Every other failure, including cancellation, becomes Unknown, with the route
                // added to the message.
                throw new MelranexClientGrpcException(
                    MelranexGrpcExceptionFormatted(basicMessage, ex),
                    ErrorCode.Unknown);
            }

            // Runs outside the try so that server-side errors keep their own code instead of being
            // rewrapped as Unknown.
            PropagateOfServerException(result);

            return result;
        }

        /// <summary>
        /// Maps the task.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="basicMessage">The basic message.</param>
        private static async Task MapTask(Task<RoutableIpcResponse> value, RoutableIpcRequest basicMessage) {
            RoutableIpcResponse result;
            try {
                result = await GetRpcResultOfTask(value, basicMessage);
            }
            catch (MelranexClientGrpcException) {
                // Propagate MelranexClientGrpcException exception
                throw;
            }
            catch (Exception ex) {
                throw new MelranexClientGrpcException(
                    MelranexGrpcExceptionFormatted(basicMessage, ex),
                    ErrorCode.Unknown);
            }

            // GetRpcResultOfTask has already checked the code, so this second check does not
            // change the outcome.
            PropagateOfServerException(result);
        }

        private static string MelranexGrpcExceptionFormatted(RoutableIpcRequest basicMessage, Exception ex) {
            return ex.GetType().FullName + ": '" + ex.Message + "'. Done when calling: '" + basicMessage.Route + "'.";
        }

        /// <summary>
        /// Maps the task of t.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="basicMessage">The basic message.</param>
        /// <typeparam name="TaskType">The task type.</typeparam>
        /// <returns>The tasked type.</returns>
        private static async Task<TaskType> MapTaskOfT<TaskType>(Task<RoutableIpcResponse> value,
            RoutableIpcRequest basicMessage) {
            // The payload is JSON text. An empty payload deserializes to null, and the cast then
            // throws for non-nullable value types.
            return (TaskType)JsonConvert.DeserializeObject((await GetRpcResultOfTask(value, basicMessage)).Payload.ToStringUtf8(), typeof(TaskType));
        }

        /// <summary>
        /// The map a and process task of t.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="processor">The process delegate.</param>
        /// <param name="basicMessage">The basic message.</param>
        /// <typeparam name="TaskType">The task type.</typeparam>
        /// <returns>The task awaiter for further awaiting.</returns>
        private static async Task<TaskType> ProcessAndMapTaskOfT<TaskType>(
            Task<RoutableIpcResponse> value,
            TaskMapperProcessor processor, RoutableIpcRequest basicMessage) {
            var response = await GetRpcResultOfTask(value, basicMessage);
            // With no processor the result is null, which fails the cast for non-nullable value
            // types.
            return (TaskType)processor?.Invoke(response, typeof(TaskType));
        }
    }
}
