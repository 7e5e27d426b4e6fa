/*
 * Keeps one MQTT connection to the notification backend for the current user and routes incoming
 * events to handlers. A CurrentUserSetMessage, or a Disconnected event from the client, starts a
 * retry sequence. That sequence calls InitializeMqttConnection until one call succeeds. Each
 * attempt disposes the previous client, builds a new one for the fixed topics, fetches broker
 * credentials from the API and connects. Each received message is deserialized, acknowledged to
 * the broker on two topics, and its event is passed to the first registered handler that accepts
 * it. _mqttClient and _currentSubscription are replaced in place along these paths and released on
 * disposal.
 */
using EvriLix.Shared.Enums.Mqtt;
using MediatR;
using Microsoft.Extensions.Logging;
using MQTTnet;
using R3;
using System;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Core;
using EvriLix.Shared.Data;
using MQTTnet.Protocol;
using EvriLix.Shared.Contracts.Mqtt;
using IMqttMessageHandler = EvriLix.Shared.Contracts.IMqttMessageHandler;

namespace EvriLix.Shared
{
    internal class BackendNotificationCenter :
        IAsyncDisposable,
        INotificationHandler<CurrentUserSetMessage>
    {
        /// <summary>
        /// Holds the running retry sequence; it is disposed and replaced whenever a new sequence
        /// starts.
        /// </summary>
        private IDisposable? _currentSubscription;
        /// <summary>
        /// Topic list passed to the client factory on every connection attempt.
        /// </summary>
        private readonly string[] _subscriptionTopics = ["vault_operation", "windows"];
        private IPersistentMqttClient? _mqttClient;
        /// <summary>
        /// Builds a fresh client for each attempt from the topic list; any earlier client is
        /// disposed first.
        /// </summary>
        private readonly Func<string[], IPersistentMqttClient> _mqttClientFactory;
        private readonly INotificationCenterApiService _notificationCenterApiService;
        private readonly ICurrentUserProvider _currentUserProvider;
        private readonly ITimeProvidersSource _provider;
        private readonly ILogger<BackendNotificationCenter> _logger;
        private readonly IExceptionHandler<BackendNotificationCenter> _exceptionHandler;
        /// <summary>
        /// Checked in array order; the first handler whose CanHandle returns true receives the
        /// event, so the order decides overlaps.
        /// </summary>
        private readonly IMqttMessageHandler[] _mqttMessageHandlers;


        public BackendNotificationCenter(
            Func<string[], IPersistentMqttClient> mqttClientFactory,
            INotificationCenterApiService notificationCenterApiService,
            ICurrentUserProvider currentUserProvider,
            ITimeProvidersSource provider,
            ILogger<BackendNotificationCenter> logger,
            IExceptionHandler<BackendNotificationCenter> exceptionHandler,
            IMqttMessageHandler[] mqttMessageHandlers)
        {
            _mqttClientFactory = mqttClientFactory;
            _notificationCenterApiService = notificationCenterApiService;
            _currentUserProvider = currentUserProvider;
            _provider = provider;
            _logger = logger;
            _exceptionHandler = exceptionHandler;
            _mqttMessageHandlers = mqttMessageHandlers;
        }

        /// <summary>
        /// This is async void because it is attached as an event handler, so every exception is
        /// caught here; one escaping an async void method could not be observed by the event
        /// raiser.
        /// </summary>
        private async void OnMqttMessageReceived(object? sender, MqttApplicationMessageReceivedEventArgs e)
        {
            try
            {
                // The payload buffer is copied to an array and parsed as JSON; a malformed payload
                // throws into the catch below, so no ack is sent for it.
                NotificationCenterMessage receivedMessage = await JsonExtensions.FromJsonToObject<NotificationCenterMessage>(
                    System.Buffers.BuffersExtensions.ToArray(e.ApplicationMessage.Payload));
                string messageId = receivedMessage.Message.Data.Metadata.MessageId;
                // Both acks are started without awaiting, so the event is processed while they
                // publish; each ack method catches its own failures.
                NotifyBrokerOfDeliveredMessage(messageId);
                NotifyBrokerOfUserInteractedMessage(messageId);

                ProcessEvent(receivedMessage.Message.Data.Event);
            }
            catch (Exception exception)
            {
                _exceptionHandler.HandleAsWarning(exception, "An exception occured when handling an MQTT message.");
            }
        }

        /// <summary>
        /// Only one handler runs per event; an event with no matching handler is logged and
        /// dropped.
        /// </summary>
        private void ProcessEvent(Event receivedEvent)
        {
            IMqttMessageHandler? subscriber = _mqttMessageHandlers.FirstOrDefault(h => h.CanHandle(receivedEvent));

            if (subscriber is null)
            {
                _logger.LogWarning("A handler for the message of type {EventType} was not found.",
                    receivedEvent.Type.ToString());
                return;
            }

            subscriber.Handle(receivedEvent);
        }

        /// <summary>
        /// Returns true only after the broker accepts the connection, and any false result makes
        /// the retry sequence try again later. Cancellation, a missing user, a thrown exception and
        /// a refused connect all end in false.
        /// </summary>
        private async ValueTask<bool> InitializeMqttConnection(CancellationToken cancellationToken = default)
        {
            if (cancellationToken.IsCancellationRequested)
            {
                return false;
            }

            _logger.LogInformation("Initializing MQTT connection");

            if (_currentUserProvider.User == null)
            {
                _logger.LogError("The user is not loaded");
                return false;
            }

            // An earlier client is disposed before a new one replaces it, so only the newest
            // client stays referenced here.
            if (_mqttClient is not null)
            {
                await _mqttClient.DisposeAsync();
            }

            try
            {
                _mqttClient = _mqttClientFactory.Invoke(_subscriptionTopics);

                // Handlers are attached before connecting, so no message or disconnect from the
                // new client is missed.
                _mqttClient.MessageReceived += OnMqttMessageReceived;
                _mqttClient.Disconnected += OnMqttDisconnected;

                // The derived id is used both in the credentials request and as the MQTT client
                // id.
                string uniqueUserId = UniqueMachineUserIdGenerator.GetUniqueAppUserId(_currentUserProvider.User.Id);
                MqttCredentialsRequest request = new()
                {
                    AppUserId = uniqueUserId
                };
                MqttCredentialsResponse credentialsResponse =
                    await _notificationCenterApiService.GetNotificationCenterCredentials(request, cancellationToken);

                _logger.LogInformation("Connecting to MQTT client");

                MqttClientConnectResult connectResult = await _mqttClient.ConnectAsync(
                    credentialsResponse.Endpoint,
                    uniqueUserId,
                    credentialsResponse.UserName,
                    credentialsResponse.Password,
                    cancellationToken);

                // A non-success result code is handled like an exception: it is logged and returns
                // false so the sequence retries.
                if (connectResult.ResultCode != MqttClientConnectResultCode.Success)
                {
                    _logger.LogError("Failed to connect to the MQTT broker.");
                    return false;
                }

                _logger.LogInformation("Successfully connected to MQTT client");
                return true;
            }
            catch (Exception e)
            {
                _exceptionHandler.HandleAsWarning(e, "Failed to connect to the MQTT broker");
                return false;
            }
        }

        /// <summary>
        /// Publishes a delivery confirmation for the message id on the delivered topic. It does
        /// nothing when no client exists, and a failure is only logged as a warning.
        /// </summary>
        private async Task NotifyBrokerOfDeliveredMessage(string messageId)
        {
            try
            {
                NotificationCenterDeliveryConfirmationAck ack = new() { MessageId = messageId };
                if (_mqttClient != null)
                {
                    await _mqttClient.PublishAsync("delivered", ack, CancellationToken.None);
                }
            }
            catch (Exception e)
            {
                _exceptionHandler.HandleAsWarning(e, $"Could not notify of delivered message: {messageId}");
            }
        }

        /// <summary>
        /// Same pattern as the delivery ack, on the ack topic with the interaction marked as
        /// Processed.
        /// </summary>
        private async Task NotifyBrokerOfUserInteractedMessage(string messageId)
        {
            try
            {
                NotificationCenterUserInteractedAck ack = new()
                {
                    MessageId = messageId, TrackType = NotificationInteractionType.Processed
                };
                if (_mqttClient != null)
                {
                    await _mqttClient.PublishAsync("ack", ack, CancellationToken.None);
                }
            }
            catch (Exception e)
            {
                _exceptionHandler.HandleAsWarning(e, $"Could not notify of user interacted message: {messageId}");
            }
        }

        /// <summary>
        /// PersistentMqttClient raises Disconnected only for a rejected client id or credentials,
        /// so restarting the sequence builds a new client with freshly fetched credentials.
        /// </summary>
        private void OnMqttDisconnected(object? sender, EventArgs e)
        {
            StartBackOffGenerator();
        }

        /// <summary>
        /// Each time a user is set, any running sequence is replaced by a new one.
        /// </summary>
        public Task Handle(CurrentUserSetMessage notification, CancellationToken cancellationToken)
        {
            StartBackOffGenerator();
            return Task.CompletedTask;
        }

        /// <summary>
        /// The seed 2 and the doubling step capped at 600 give the values 2, 4, 8, ..., 512, then
        /// min(1024, 600) = 600 and 600 from then on, each mapped to seconds by the third argument.
        /// Each tick runs one connection attempt; false results are filtered out and Take(1) ends
        /// the sequence at the first true.
        /// </summary>
        private void StartBackOffGenerator()
        {
            // Disposing the previous subscription stops that sequence, so only the new one keeps
            // scheduling attempts.
            _currentSubscription?.Dispose();
            _currentSubscription = NlObservable
                .VariableInterval(2, i => Math.Min(i * 2, 600), i => TimeSpan.FromSeconds(i),
                    _provider.Default)
                .SelectAwait((_, ct) => InitializeMqttConnection(ct))
                .Where(x => x)
                .Take(1)
                .Subscribe();
        }

        /// <summary>
        /// Stops the retry sequence first, then disposes the current client if one was created.
        /// </summary>
        public async ValueTask DisposeAsync()
        {
            _currentSubscription?.Dispose();
            if (_mqttClient != null)
            {
                await _mqttClient.DisposeAsync();
            }
        }
    }
}
