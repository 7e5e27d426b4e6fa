/*
 * Wraps an MQTTnet client so the app can connect to a broker over TLS 1.2 with per-user
 * credentials, publish JSON messages and receive messages through the MqttMessageReceived event.
 * ConnectAsync builds the connection options and connects, then OnConnectedToMqtt subscribes to
 * the topics given earlier through SetSubscribeTopics. OnConnectionClosed handles reconnection
 * after a randomized backoff delay. When the last connect was refused as not authorized, it calls
 * the handler from SetReconnectHandler; otherwise it reconnects with the stored options. A null
 * _mqttClientOptions also acts as a flag: DisconnectAsync, and ConnectAsync when it switches
 * users, clear it so the disconnect handler does not reconnect.
 */
using System;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using MQTTnet;
using MQTTnet.Adapter;
using MQTTnet.Exceptions;
using MQTTnet.Protocol;
using Newtonsoft.Json;
using EvriLix.Core.Helpers;
using EvriLix.Data;
using EvriLix.Data.Defaults;
using EvriLix.Data.Models;
using EvriLix.Infrastructure.MqttClient.Contracts;
using EvriLix.Infrastructure.NotificationCenter.EventArgs;
using EvriLix.Logging.Interfaces;

namespace EvriLix.Infrastructure.MqttClient
{
    public partial class MqttClient : Contracts.IMqttClient, IDisposable
    {
        private readonly MQTTnet.IMqttClient _mqttClient;
        private readonly IMelranexLogger     _logger;
        
        public  event EventHandler<MqttMessageReceivedEventArgs> MqttMessageReceived;

        private readonly MqttClientFactory _mqttFactory;
        private MqttClientOptions  _mqttClientOptions;

        /// <summary>
        /// Starts empty, so OnConnectedToMqtt subscribes to nothing until SetSubscribeTopics
        /// supplies topics.
        /// </summary>
        private string[] _subscribeTopics = System.Array.Empty<string>();

        /// <summary>
        /// Result code of the latest connect attempt; it stays null when the attempt threw instead
        /// of returning a code.
        /// </summary>
        private MqttClientConnectResultCode? _connectResponse;

        private bool _disposed = true;
        /// <summary>
        /// Counts disconnect events that came without a live connection, meaning failed attempts.
        /// It is reset on each successful connect and selects the backoff tier in
        /// GetReconnectDuration.
        /// </summary>
        private int _failedConnectionCount;

        /// <summary>
        /// Invoked in place of a plain reconnect when the broker answered NotAuthorized, because
        /// retrying the same stored credentials would be refused again.
        /// </summary>
        private Func<Task> _reconnectHandler;

        public MqttClient(IMelranexLogger logger)
        {
            _logger   = logger;
            _disposed = false;

            _mqttFactory = new MqttClientFactory();
            _mqttClient  = _mqttFactory.CreateMqttClient();

            // Handlers are attached once here and stay attached for the client's lifetime.
            SubscribeToClientEvents();
        }
        
        public bool IsConnected => _mqttClient.IsConnected;

        private void SubscribeToClientEvents()
        {
            _mqttClient.ApplicationMessageReceivedAsync += OnMqttMsgPublishReceived;
            _mqttClient.ConnectedAsync += OnConnectedToMqtt;
            _mqttClient.DisconnectedAsync += OnConnectionClosed;
        }

        public async Task ConnectAsync(MqttBrokerResult brokerResult, string appUserId, CancellationToken cancellationToken)
        {
            try
            {
                // When the same user name is already connected, nothing changes, so no reconnect
                // or resubscribe happens.
                if (_mqttClientOptions?.Credentials?.GetUserName(_mqttClientOptions) == brokerResult?.UserName && _mqttClient is { IsConnected: true })
                {
                    return;
                }

                if (_mqttClient is { IsConnected: true })
                {
                    // Cleared before disconnecting so the disconnected event sees null options and
                    // does not reconnect with the previous user's credentials.
                    _mqttClientOptions = null;
                    await _mqttClient.DisconnectAsync();
                }

                BuildMqttClientOptions(brokerResult, appUserId);

                // Reset so that a connect that throws does not leave an older NotAuthorized code
                // for OnConnectionClosed to act on.
                _connectResponse = null;
                if (_mqttClient is null) return;
                
                // Kept so OnConnectionClosed can tell an authorization failure from other
                // failures: MQTTnet 5 returns a refused connect's code instead of throwing.
                _connectResponse = (await _mqttClient.ConnectAsync(_mqttClientOptions, cancellationToken)).ResultCode;
            }
            catch (MqttConnectingFailedException e)
            {
                // Connect failures are only logged; the caller gets no exception and must check
                // IsConnected.
                _logger.Error($"MQTT: fail on connect", e);
            }
            catch (Exception e)
            {
                _logger.Error($"MQTT: fail on connect", e);
            }
        }

        public async Task DisconnectAsync()
        {
            try
            {
                // Clearing the options is what stops OnConnectionClosed from reconnecting after
                // this deliberate disconnect.
                _mqttClientOptions = null;
                await _mqttClient.DisconnectAsync();
            }
            catch (Exception e)
            {
                _logger.Error($"MQTT: fail on disconnect", e);
            }
        }

        public async Task PublishAsync(string topic, object message)
        {
            // The message object is serialized to JSON with Newtonsoft and sent as UTF-8 bytes
            // with QoS 1, so the broker may deliver duplicates. Exceptions from the publish are
            // not caught here.
            var applicationMessage = new MqttApplicationMessageBuilder()
                .WithTopic(topic)
                .WithPayload(Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(message)))
                .WithQualityOfServiceLevel(MqttQualityOfServiceLevel.AtLeastOnce)
                .Build();

            var result = await _mqttClient.PublishAsync(applicationMessage, CancellationToken.None);
            _logger.Info($"MQTT: Message publish result {result.ReasonCode}");
        }

        private void BuildMqttClientOptions(MqttBrokerResult brokerResult, string appUserId)
        {
            // The app user id becomes the MQTT client id, and clean session means the broker keeps
            // no subscriptions between connections, which is why OnConnectedToMqtt subscribes
            // again on every connect.
            _mqttClientOptions = new MqttClientOptionsBuilder()
                .WithTcpServer(brokerResult.Endpoint.Host, brokerResult.Endpoint.Port)
                .WithClientId(appUserId)
                .WithCredentials(brokerResult.UserName, brokerResult.Password)
                .WithCleanSession()
                .WithTlsOptions(new MqttClientTlsOptions
                {
                    CertificateValidationHandler = ValidateCertificates,
                    UseTls                       = true,
                    SslProtocol                  = SslProtocols.Tls12
                })
                .Build();
        }

        private bool ValidateCertificates(MqttClientCertificateValidationEventArgs context)
        {
            // Accepting or rejecting the broker certificate is left to CertificateHelper, based on
            // the chain and the SSL policy errors.
            return CertificateHelper.ValidateCertificates(context.Chain, context.SslPolicyErrors);
        }
        
        private Task OnMqttMsgPublishReceived(MqttApplicationMessageReceivedEventArgs e)
        {
            // The payload is decoded as UTF-8 text, and subscribers run synchronously before this
            // handler returns to MQTTnet.
            string msgPayload = Encoding.UTF8.GetString(e.ApplicationMessage.Payload);
            MqttMessageReceived?.Invoke(this, new MqttMessageReceivedEventArgs(e.ApplicationMessage.Topic, msgPayload));

            return Task.CompletedTask;
        }

        private async Task OnConnectedToMqtt(MqttClientConnectedEventArgs e)
        {
            // A successful connect ends any failure streak, so later drops start again from the
            // shortest backoff tier.
            _failedConnectionCount = 0;

            try
            {
                if (_subscribeTopics.Length == 0)
                {
                    return;
                }

                // All topics go into a single subscribe request, each at QoS 1.
                var optionsBuilder = _mqttFactory.CreateSubscribeOptionsBuilder();

                foreach (var topic in _subscribeTopics)
                {
                    optionsBuilder.WithTopicFilter(f => f.WithTopic(topic).WithAtLeastOnceQoS());
                }
                var subOptions = optionsBuilder.Build();

                await _mqttClient.SubscribeAsync(subOptions, CancellationToken.None);
            }
            catch (MqttProtocolViolationException)
            {
            }
            catch (Exception ex)
            {
                _logger.Error($"MQTT: failed to subscribe to topics", ex);
            }
        }

        private async Task OnConnectionClosed(MqttClientDisconnectedEventArgs e)
        {
            // Null options mean the disconnect was deliberate (DisconnectAsync or a user switch),
            // so no reconnect is attempted.
            if (_mqttClientOptions == null)
            {
                return;
            }

            // Only failed attempts raise the count; losing a connection that was live waits in the
            // base 5–9 second tier.
            if (!e.ClientWasConnected)
            {
                _failedConnectionCount++;
            }

            await Task.Delay(GetReconnectDuration());

            // NotAuthorized means the stored credentials are refused. Without a handler,
            // reconnection stops here until ConnectAsync is called again.
            if (_connectResponse == MqttClientConnectResultCode.NotAuthorized)
            {
                if (_reconnectHandler == null)
                {
                    return;
                }

                // Cleared first so a later disconnect is not read as another authorization failure
                // unless a new connect returns that code.
                _connectResponse = null;

                await _reconnectHandler();
                return;
            }

            // Each reconnect attempt is bounded by Constants.LongTimeoutTime.
            using var cts = new CancellationTokenSource(Constants.LongTimeoutTime);
            await ConnectAsyncWithOldCredentials(cts.Token);
        }

        private async Task ConnectAsyncWithOldCredentials(CancellationToken cancellationToken)
        {
            try
            {
                // Skips the attempt if a connection was already re-established during the delay,
                // for example by ConnectAsync.
                if (_mqttClient is null || _mqttClient.IsConnected)
                {
                    return;
                }

                _connectResponse = null;
                _connectResponse = (await _mqttClient.ConnectAsync(_mqttClientOptions, cancellationToken)).ResultCode;
            }
            catch (MqttConnectingFailedException e)
            {
                _logger.Error($"MQTT: fail on connect", e);
            }
            catch (Exception e)
            {
                _logger.Error($"MQTT: fail on connect", e);
            }
        }

        public void SetSubscribeTopics(string[] topics)
        {
            // Takes effect on the next connected event; a client that is already connected is not
            // resubscribed.
            _subscribeTopics = topics;
        }

        public void SetReconnectHandler(Func<Task> reconnectHandler)
        {
            _reconnectHandler = reconnectHandler;
        }

        /// <summary>
        /// Random.Next excludes its upper bound. Counts 0–4 wait 5–9 s, 5–10 wait 10–59 s, 11–20
        /// wait 60–299 s, and above 20 wait 300–599 s. For example, 12 failures give a delay of
        /// 60–299 s.
        /// </summary>
        private TimeSpan GetReconnectDuration()
        {
            if (_failedConnectionCount > 20)
            {
                return TimeSpan.FromSeconds(new Random().Next(300, 600));
            }

            if (_failedConnectionCount > 10)
            {
                return TimeSpan.FromSeconds(new Random().Next(60, 300));
            }

            if (_failedConnectionCount > 4)
            {
                return TimeSpan.FromSeconds(new Random().Next(10, 60));
            }

            return TimeSpan.FromSeconds(new Random().Next(5, 10));
        }

        #region Dispose

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        ~MqttClient()
        {
            Dispose(false);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (_disposed)
            {
                return;
            }

            // Only an explicit Dispose releases the MQTTnet client; the finalizer path does not
            // touch managed objects.
            if (disposing)
            {
                _mqttClient?.Dispose();
            }

            _disposed = true;
        }

        #endregion
    }
}
