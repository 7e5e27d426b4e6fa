/*
 * Wraps an MQTTnet client so it stays connected. The connect options require TLS and strict
 * certificate checks, and the topics are subscribed after every successful connect. An unexpected
 * disconnect triggers a delayed reconnect with the stored options. Incoming messages are passed on
 * through MessageReceived. Disconnected is raised only when a disconnect after a completed
 * subscription reports a rejected client id, bad credentials or missing authorization, which
 * leaves the owner to build a new client. _reconnectCounter and _wasConnected are shared between
 * the connect and disconnect handlers.
 */
using System;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Threading;
using System.Threading.Tasks;
using MediatR;
using Microsoft.Extensions.Logging;
using MQTTnet;
using MQTTnet.Diagnostics.Logger;
using MQTTnet.Formatter;
using MQTTnet.Protocol;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Core;
using EvriLix.Shared.Data;
using EvriLix.Shared.Contracts.Mqtt;

namespace EvriLix.Shared
{
    internal class PersistentMqttClient : IPersistentMqttClient, IAsyncDisposable
    {
        /// <summary>
        /// Number of reconnect attempts since the last success; it drives the delay and is reset to
        /// zero only when a reconnect succeeds.
        /// </summary>
        private int _reconnectCounter;
        private readonly IMqttClient _mqttNet;
        private readonly IExceptionHandler<PersistentMqttClient> _exceptionHandler;
        private readonly ILogger<PersistentMqttClient> _logger;
        /// <summary>
        /// Set after the first successful subscription and never cleared; until then disconnects
        /// are ignored, so a failed initial connect is left to the caller.
        /// </summary>
        private bool _wasConnected;
        
        public event EventHandler<MqttApplicationMessageReceivedEventArgs>? MessageReceived;
        
        public event EventHandler<EventArgs>? Disconnected;

        public PersistentMqttClient(
            IMqttClient mqttNet,
            IExceptionHandler<PersistentMqttClient> exceptionHandler,
            ILogger<PersistentMqttClient> logger,
            string[] subscriptionTopics)
        {
            _exceptionHandler = exceptionHandler;
            _logger = logger;
            _mqttNet = mqttNet;
            // Handlers are attached once here and detached in DisposeAsync.
            _mqttNet.ApplicationMessageReceivedAsync += OnMessageReceived;
            _mqttNet.DisconnectedAsync += OnDisconnected;
            _mqttNet.ConnectedAsync += OnConnected;

            SubscriptionTopics = subscriptionTopics;
        }

        public string[] SubscriptionTopics { get; }

        /// <summary>
        /// Only the host and port are taken from the URI; its scheme and path are ignored, and TLS
        /// is always used.
        /// </summary>
        public Task<MqttClientConnectResult> ConnectAsync(Uri uri, string clientId, string userName, string password, CancellationToken cancellationToken = default)
        {
            MqttClientOptions options = new MqttClientOptionsBuilder()
                .WithTcpServer(uri.Host, uri.Port, AddressFamily.Unspecified)
                .WithClientId(clientId)
                .WithCredentials(userName, password)
                .WithProtocolVersion(MqttProtocolVersion.V311)
                .WithCleanSession(true)

                // Timeout for a response from the server after connecting.
                .WithTimeout(HttpClientConstants.HTTP_CLIENT_REQUEST_TIMEOUT)
                .WithTlsOptions(x =>
                {
                    // Secure connection.
                    x.UseTls();

                    // Do not ignore invalid SSL certificates.
                    x.WithIgnoreCertificateChainErrors(false);

                    x.WithIgnoreCertificateRevocationErrors(false);

                    // We don't want to allow the MQTT broker to use any certificate that it chooses to send to this device
                    x.WithCertificateValidationHandler(ValidateCertificates);

                    // Acceptable TLS protocol versions.
                    x.WithSslProtocols(SslProtocols.Tls12 | SslProtocols.Tls13);
                })
                .Build();

            // MQTTnet keeps these options after connecting, and OnDisconnected reuses them through
            // _mqttNet.Options to reconnect with the same credentials.
            return _mqttNet.ConnectAsync(options, cancellationToken);
        }

        public Task DisconnectAsync(CancellationToken cancellationToken = default)
        {
            return _mqttNet.DisconnectAsync(cancellationToken: cancellationToken);
        }

        /// <summary>
        /// Serializes the message to JSON, encodes it as UTF-8 and publishes with QoS 1, so the
        /// broker may receive it more than once.
        /// </summary>
        public async Task PublishAsync(string topic, object message, CancellationToken cancellationToken = default)
        {
            var mqttMessage = new MqttApplicationMessageBuilder()
                .WithTopic(topic)
                .WithPayload(System.Text.Encoding.UTF8.GetBytes(await JsonExtensions.FromObjectToJson(message)))
                .WithQualityOfServiceLevel(MqttQualityOfServiceLevel.AtLeastOnce)
                .Build();
            
            await _mqttNet.PublishAsync(mqttMessage, cancellationToken);
        }

        /// <summary>
        /// Accepts the server certificate only when TLS reports no policy errors at all, such as a
        /// name mismatch or an untrusted chain.
        /// </summary>
        private bool ValidateCertificates(MqttClientCertificateValidationEventArgs context)
        {
            return context.SslPolicyErrors == SslPolicyErrors.None;
        }

        /// <summary>
        /// Forwards synchronously: handlers run inside the MQTTnet callback, and the returned task
        /// is already complete.
        /// </summary>
        private Task OnMessageReceived(MqttApplicationMessageReceivedEventArgs arg)
        {
            MessageReceived?.Invoke(this, arg);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Subscribes to all topics in one request with QoS 1 after each connect. This is needed
        /// because a clean session keeps no subscriptions across connections. A subscribe failure
        /// is logged and leaves _wasConnected unchanged.
        /// </summary>
        private async Task OnConnected(MqttClientConnectedEventArgs args)
        {
            try
            {
                MqttClientSubscribeOptionsBuilder subscribeOptionsBuilder = new();
                foreach (string topic in SubscriptionTopics)
                {
                    subscribeOptionsBuilder
                        .WithTopicFilter(f =>
                            f.WithTopic(topic)
                                .WithAtLeastOnceQoS());
                }

                await _mqttNet.SubscribeAsync(subscribeOptionsBuilder.Build());
                _wasConnected = true;
            }
            catch (Exception e)
            {
                _exceptionHandler.HandleAsWarning(e, "Failed to subscribe to topics");
            }
        }

        private async Task OnDisconnected(MqttClientDisconnectedEventArgs arg)
        {
            // Before any successful subscription, a disconnect is ignored: there is no reconnect
            // and no Disconnected event.
            if (!_wasConnected)
            {
                return;
            }
            
            // These codes mean the id or credentials were rejected, and a retry here would reuse
            // them. The owner is told instead, and no reconnect happens here.
            if (arg.ConnectResult?.ResultCode is MqttClientConnectResultCode.ClientIdentifierNotValid
                or MqttClientConnectResultCode.BadUserNameOrPassword
                or MqttClientConnectResultCode.NotAuthorized)
            {
                 Disconnected?.Invoke(this, EventArgs.Empty);
                 return;
            }
            
            _logger.LogInformation("MQTT client was disconnected");
            // The count is squared before it is incremented, capped at 600 seconds. A counter of 0
            // gives no wait, 3 gives 9 s, and from 25 on (625) the cap applies. The log below
            // therefore reports the incremented count.
            var delay = TimeSpan.FromSeconds(Math.Min(Math.Pow(_reconnectCounter++, 2), 600));
            await Task.Delay(delay);
            try
            {
                _logger.LogInformation("Attempting connection for the {counter} time", _reconnectCounter);
                // One attempt per disconnect: success resets the counter, while failure keeps it,
                // so any later attempt waits longer.
                await _mqttNet.ConnectAsync(_mqttNet.Options);
                _logger.LogInformation("MQTT reconnect attempt {counter} successful", _reconnectCounter);
                _reconnectCounter = 0;
            }
            catch (ObjectDisposedException ode)
            {
                // Raised when the client was disposed during the delay; it is logged and no retry
                // follows.
                _logger.LogWarning(ode, "Tried to reconnect but the MQTT client is disposed.");
            }
            catch (Exception e) when (e is not MQTTnet.Exceptions.MqttCommunicationException)
            {
                // The filter lets a MqttCommunicationException pass uncaught out of this handler;
                // every other failure is reported as a warning.
                _exceptionHandler.HandleAsWarning(e, "The MQTT client lost connection to the broker. The reconnect attempt ended with an exception.");
            }
        }

        /// <summary>
        /// Handlers are detached before disconnecting, so the disconnect caused here does not start
        /// a reconnect; MessageReceived subscribers are cleared so no later message reaches them.
        /// </summary>
        public async ValueTask DisposeAsync()
        {
            MessageReceived = null;
            _mqttNet.ApplicationMessageReceivedAsync -= OnMessageReceived;
            _mqttNet.DisconnectedAsync -= OnDisconnected;
            _mqttNet.ConnectedAsync -= OnConnected;
            await _mqttNet.TryDisconnectAsync();
            _mqttNet.Dispose();
        }
    }
}
