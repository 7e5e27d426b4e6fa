/*
 * Keeps one RoutingIpcClient for a named channel and forwards routed requests to it. The client is
 * created lazily on the first call, and `Reset` disposes and drops it after any handled failure,
 * so the next call builds a fresh one. Before each call the code checks that the channel still
 * exists. During each call it subscribes to `ChannelUtilities.OnChannelChanged`, so a Closed
 * notification for this channel cancels the running execution. The gRPC `Cancelled` status that
 * follows is rethrown as a channel-not-found error. The subscription is always removed in
 * `finally`, so the handler is attached only while a call is in progress.
 */
using System;
using System.Threading.Tasks;
using Melranex.Communication.Grpc.Routing;
using Melranex.Communication.Ipc.Annotations;
using Melranex.Communication.Ipc.Data;
using Melranex.Communication.Ipc.Core.Logging;
using Melranex.Communication.Ipc.Annotations.Utilities;
using Melranex.Communication.Ipc.Annotations.Utilities.PipesWatcher;
using Melranex.Communication.Ipc.Internal;

namespace Melranex.Communication.Ipc.Routing.Client
{
    public class CircuitBreakerIpcClient
    {
        readonly string _channelName;
        /// <summary>
        /// Null until the first call and again after `Reset`. `GetClientSafe` is the only place
        /// that assigns a new instance.
        /// </summary>
        RoutingIpcClient? _client;

        public CircuitBreakerIpcClient(string channelName)
        {
            _channelName = channelName;
        }
        
        private void OnChannelChanged(PipeChangeType changeType, string channelName)
        {
            // Notifications for other channels, and any change type other than Closed, are
            // ignored.
            if (changeType == PipeChangeType.Closed && channelName == _channelName)
            {
                _client?.CancelExecution();
            }
        }
        
        private RoutingIpcClient GetClientSafe(string apiMethod)
        {
            // This check runs on every call, even when a client is already cached, so a channel
            // that has gone away fails before any request is sent.
            if (!ChannelUtilities.Exists(_channelName))
            {
                var message =
                    $"Grpc channel '{_channelName}' does not exist. It was happening when trying to call: '{apiMethod}'.`";
                IpcLogger.GetLogger(this).Error(message);

                throw new MelranexClientGrpcException(message,
                                                  ErrorCode.GrpcClientChannelNotFound);
            }
            
            if (_client != null)
            {
                return _client;
            }

            _client = new RoutingIpcClient(_channelName);
            
            return _client;
        }

        /// <summary>
        /// Disposes the cached client and clears it, so the next `GetClientSafe` call constructs a
        /// new RoutingIpcClient for the same channel.
        /// </summary>
        public void Reset()
        {
            _client?.Dispose();
            _client = null;
        }

        public RoutableIpcResponse ExecuteRequest(RoutableIpcRequest basicMessage)
        {
            // The delegate built here and the one removed in `finally` come from the same method
            // on the same instance, so they compare equal and the removal detaches exactly this
            // subscription.
            ChannelUtilities.OnChannelChanged += OnChannelChanged;

            try
            {
                return GetClientSafe(basicMessage.Route).ExecuteRequest(basicMessage);
            }
            catch (MelranexClientGrpcException)
            {
                // The channel is missing or the call failed with a library error, so the cached
                // client is dropped before the exception is rethrown unchanged.
                Reset();
                throw;
            }
            catch (global::Grpc.Core.RpcException ex) when (ex.StatusCode == global::Grpc.Core.StatusCode.Cancelled)
            {
                Reset();
                throw new MelranexClientGrpcException(
                    $"Pipe '{_channelName}' was disconnected.",
                    ErrorCode.GrpcClientChannelNotFound);
            }

            finally
            {
                ChannelUtilities.OnChannelChanged -= OnChannelChanged;    
            }
        }
            
        /// <summary>
        /// Follows the same flow as `ExecuteRequest`. Because the call is awaited inside `try`, the
        /// event subscription stays in place until the asynchronous call completes or throws.
        /// </summary>
        public async Task<RoutableIpcResponse?> ExecuteRequestAsync(RoutableIpcRequest basicMessage)
        {
            ChannelUtilities.OnChannelChanged += OnChannelChanged;
            
            try
            {
                return await GetClientSafe(basicMessage.Route).ExecuteRequestAsync(basicMessage);
            }
            catch (MelranexClientGrpcException)
            {
                Reset();
                throw;
            }
            catch (global::Grpc.Core.RpcException ex) when (ex.StatusCode == global::Grpc.Core.StatusCode.Cancelled)
            {
                Reset();
                throw new MelranexClientGrpcException(
                    $"Pipe '{_channelName}' was disconnected.",
                    ErrorCode.GrpcClientChannelNotFound);
            }
            finally
            {
                ChannelUtilities.OnChannelChanged -= OnChannelChanged;    
            }
        }

        public string CurrentChannel => _channelName;

        public override string ToString()
        {
            return $"Ipc channel: '{_channelName}'";
        }
    }
}
