#region

using System;
using System.Linq;
using System.Threading.Tasks;
using Melranex.Communication.Ipc.Annotations;
using Melranex.Communication.Ipc.Annotations.Utilities;
using Melranex.Communication.Ipc.Routing.Client;

#endregion

namespace Melranex.Communication.Ipc.Routing.Utils
{
    /// <summary>
    /// Utility class for client side helper functions.
    /// </summary>
    public static class ClientUtilities
    {
        /// <summary>
        /// Checks whether the client channel exists.
        /// </summary>
        /// <typeparam name="T">The client type.</typeparam>
        /// <param name="clientObj">The client object.</param>
        /// <returns>Whether the client channel exists.</returns>
        public static bool ClientChannelExists<T>(T clientObj)
        {
            string channelName = GetClientChannelName(clientObj);

            return ChannelUtilities.Exists(channelName);
        }

        /// <summary>
        /// Gets the client channel name.
        /// </summary>
        /// <typeparam name="T">The client type.</typeparam>
        /// <param name="clientObj">The client object.</param>
        /// <returns>The channel name.</returns>
        public static string GetClientChannelName<T>(T clientObj)
        {
            return GetClientInterface(clientObj).IpcClient.CurrentChannel;
        }

        /// <summary>
        /// Gets the internal Client interface from the client.
        /// </summary>
        /// <typeparam name="T">The client type.</typeparam>
        /// <param name="clientObj">The client object.</param>
        /// <returns>The client interface.</returns>
        public static ClientInterface<T> GetClientInterface<T>(T clientObj)
        {
            // Only ImpromptuInterface proxies carry the wrapped client; any other object,
            // including null, is rejected here.
            if (!(clientObj is ImpromptuInterface.IActLikeProxy proxy))
            {
                throw new MelranexClientGrpcException("Referenced is not a client");
            }

            // The cast fails when the proxy wraps something other than a ClientInterface<T>, such
            // as a multi client. That failure is rethrown as a client exception that keeps only
            // the message.
            try
            {
                // the target type is known to be a ClientInterface<T>, so we can either use Forward
                // (which creates and uses a CallSite each time), or we can declare a CallSite and
                // use that explicitly.
                return (ClientInterface<T>)proxy.Original;
            }
            catch (Exception ex)
            {
                throw new MelranexClientGrpcException("Cannot extract client. Reason: " + ex.Message);
            }
        }

        /// <summary>
        /// Checks whether any of the multi client channels exists.
        /// </summary>
        /// <typeparam name="T">The client type.</typeparam>
        /// <param name="clientObj">The client object.</param>
        /// <returns>Whether any client channel exists.</returns>
        public static bool MultiClientChannelExists<T>(T clientObj)
        {
            string[] client = MultiClientChannelNames(clientObj);

            // False when the multi client has no channels at all.
            return client.Any(ChannelUtilities.Exists);
        }

        /// <summary>
        /// Gets the client channel names.
        /// </summary>
        /// <typeparam name="T">The client type.</typeparam>
        /// <param name="clientObj">The client object.</param>
        /// <returns>The channel names.</returns>
        public static string[] MultiClientChannelNames<T>(T clientObj)
        {
            return GetMultiClientInterface(clientObj).IpcClients.Select(it => it.CurrentChannel).ToArray();
        }

        /// <summary>
        /// Gets the internal Client interface from the client.
        /// </summary>
        /// <typeparam name="T">The client type.</typeparam>
        /// <param name="clientObj">The client object.</param>
        /// <returns>The client interface.</returns>
        public static MultiClientInterface<T> GetMultiClientInterface<T>(T clientObj)
        {
            // Null and non-proxy objects are rejected the same way as in GetClientInterface.
            if (!(clientObj is ImpromptuInterface.IActLikeProxy proxy))
            {
                throw new MelranexClientGrpcException("Referenced is not a client");
            }

            // A proxy wrapping a single ClientInterface<T> fails this cast.
            try
            {
                // the target type is known to be a MultiClientInterface<T>, so we can either use Forward
                // (which creates and uses a CallSite each time), or we can declare a CallSite and
                // use that explicitly.
                return (MultiClientInterface<T>)proxy.Original;
            }
            catch (Exception ex)
            {
                throw new MelranexClientGrpcException("Cannot extract multi client. Reason: " + ex.Message);
            }
        }

        /// <summary>
        /// Changes the channel to the client.
        /// </summary>
        /// <typeparam name="T">The client type.</typeparam>
        /// <param name="channelName">The channel name.</param>
        /// <returns>The new client.</returns>
        public static T ChannelToClient<T>(string channelName)
            where T : class
        {
            // Each call builds a new router, so clients returned here do not share one.
            MelranexGrpcClientRouter ipcClient = new MelranexGrpcClientRouter(channelName);

            return ipcClient.Get<T>();
        }

        /// <summary>
        /// Pings the endpoint.
        /// </summary>
        /// <param name="channelName">The channel name.</param>
        /// <returns>Whether the channel is valid.</returns>
        public static async Task<bool> PingChannel(string channelName)
        {
            // Checking that the channel exists first avoids building a client and waiting on a
            // call to a server that is not there.
            if (!ChannelUtilities.Exists(channelName))
            {
                return false;
            }

            IMelranexGrpcServerInfo server = ChannelToClient<IMelranexGrpcServerInfo>(channelName);
            // Any failure, including a server error mapped to an exception, counts as an
            // unreachable channel rather than being thrown.
            try
            {
                var result = await server.Ping();
                // Any non-empty reply counts as alive, not only the exact ping text.
                return string.IsNullOrEmpty(result) == false;
            }
            catch
            {
                return false;
            }
        }
    }
}
