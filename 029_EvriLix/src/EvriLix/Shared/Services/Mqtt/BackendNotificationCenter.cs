/*
 * Keeps the app connected to the notification broker over MQTT and routes incoming events to
 * handlers. A CurrentUserSetMessage, or a Disconnected event from the client, starts a back-off
 * loop that calls InitializeMqttConnection until one attempt succeeds. Each attempt disposes the
 * previous client, builds a new one from the factory, fetches credentials from the API and
 * connects. Each received message is parsed from JSON, acknowledged to the broker on the delivered
 * and ack topics, and its event is handed to the first handler that accepts it. _mqttClient and
 * _currentSubscription are shared by these paths and replaced on each restart.
 */
using System.Text;
using MediatR;
using Microsoft.Extensions.Logging;
using MQTTnet;
using EvriLix.Shared.Contracts.ApiServices;
using EvriLix.Shared.Contracts.Exceptions;
using EvriLix.Shared.Contracts.Mqtt;
using EvriLix.Shared.Contracts.Reactive;
using EvriLix.Shared.Contracts.Users;
using EvriLix.Shared.Core.Extensions;
using EvriLix.Shared.Data.Messages.Authentication;
using EvriLix.Shared.Data;
using EvriLix.Shared.Enums.Mqtt;
using EvriLix.Shared.Helpers.Mqtt;
using EvriLix.Shared.Models.Mqtt;
using EvriLix.Shared.Models.Mqtt.Requests;
using EvriLix.Shared.Models.Mqtt.Responses;
using EvriLix.Shared.Reactive;
using R3;

namespace EvriLix.Shared.Services.Mqtt;

internal class BackendNotificationCenter : IAsyncDisposable,
    INotificationHandler<CurrentUserSetMessage>
{
    /// <summary>
    /// Topics handed to the client factory; PersistentMqttClient subscribes to each of them once
    /// its connection is established.
    /// </summary>
    private readonly string[] _subscriptionTopics = ["vault_operation", "windows"];

    /// <summary>
    /// Called once per connection attempt, so every retry works with a fresh client instead of
    /// reusing the old one.
    /// </summary>
    private readonly Func<string[], IPersistentMqttClient> _mqttClientFactory;
    private readonly ILogger<BackendNotificationCenter> _logger;
    private readonly IExceptionHandler<BackendNotificationCenter> _exceptionHandler;
    private readonly IMqttMessageHandler[] _mqttMessageHandlers;
    private readonly ICurrentUserProvider _currentUserProvider;
    private readonly INotificationCenterApiService _notificationCenterApiService;
    private readonly ITimeProvidersSource _provider;
    private IDisposable? _currentSubscription;
    /// <summary>
    /// Client from the latest attempt; the acknowledgement methods publish nothing while it is
    /// null.
    /// </summary>
    private IPersistentMqttClient? _mqttClient;

#pragma warning disable VSTHRD011 // This is a constructor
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
#pragma warning restore VSTHRD011

    /// <summary>
    /// The payload is decoded as UTF-8 JSON. Both acknowledgements are started before the event is
    /// processed, so the broker hears that the message was delivered and processed even if no
    /// handler accepts it. A payload that fails to parse lands in the catch as a warning, and the
    /// message is dropped.
    /// </summary>
    private async void OnMqttMessageReceived(object? sender, MqttApplicationMessageReceivedEventArgs e)
    {
        try
        {
            NotificationCenterMessage notificationCenterMessage =
                await Encoding.UTF8.GetString(e.ApplicationMessage.Payload)
                    .FromJsonToObject<NotificationCenterMessage>();

            string messageId = notificationCenterMessage.Message.Data.Metadata.MessageId;

            NotifyBrokerOfDeliveredMessage(messageId);
            NotifyBrokerOfUserInteractedMessage(messageId);

            ProcessEvent(notificationCenterMessage.Message.Data.Event);
        }
        catch (Exception ex)
        {
            _exceptionHandler.HandleAsWarning(ex, "An exception occured when handling an MQTT message.");
        }
    }

    /// <summary>
    /// The first handler whose CanHandle returns true wins, so the order of the injected array
    /// decides overlaps. For example, an ItemUpdated event goes to ItemUpdateMqttMessageHandler
    /// unless an earlier handler also claims it. With no match, the event is only logged.
    /// </summary>
    private void ProcessEvent(Event receivedEvent)
    {
        IMqttMessageHandler? handler = _mqttMessageHandlers.FirstOrDefault(h => h.CanHandle(receivedEvent));

        if (handler is null)
        {
            _logger.LogWarning("A handler for the message of type {EventType} was not found.", receivedEvent.Type.ToString());
            return;
        }

        handler.Handle(receivedEvent);
    }

    /// <summary>
    /// Returns true only when the broker answers Success. A cancelled token, a missing user, a
    /// thrown exception or a rejected connect all return false, so the back-off loop tries again.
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

        // The earlier connection is torn down before the replacement is built.
        if (_mqttClient is not null)
        {
            await _mqttClient.DisposeAsync();
        }

        try
        {
            _mqttClient = _mqttClientFactory(_subscriptionTopics);

            _mqttClient.MessageReceived += OnMqttMessageReceived;
            _mqttClient.Disconnected += OnMqttDisconnected;

            // The same derived id goes to the credentials API and is used as the MQTT client id,
            // tying the broker session to this app user.
            string uniqueUserId = UniqueMachineUserIdGenerator.GetUniqueAppUserId(_currentUserProvider.User.Id);

            var request = new MqttCredentialsRequest { AppUserId = uniqueUserId };

            MqttCredentialsResponse response =
                await _notificationCenterApiService.GetNotificationCenterCredentials(request, cancellationToken);

            _logger.LogInformation("Connecting to MQTT client");

            MqttClientConnectResult connectResult = await _mqttClient.ConnectAsync(
                response.Endpoint,
                uniqueUserId,
                response.UserName,
                response.Password,
                cancellationToken);

            bool reconnected = connectResult.ResultCode == MqttClientConnectResultCode.Success;

            if (!reconnected)
            {
                _logger.LogError("Failed to connect to the MQTT broker.");
                return false;
            }

            _logger.LogInformation("Successfully connected to MQTT client");
            return true;
        }
        catch (Exception ex)
        {
            _exceptionHandler.HandleAsWarning(ex, "Failed to connect to the MQTT broker");
            return false;
        }
    }

    private async Task NotifyBrokerOfDeliveredMessage(string messageId)
    {
        try
        {
            var messageDeliveredAcknowledgement = new NotificationCenterDeliveryConfirmationAck
            {
                MessageId = messageId,
            };

            if (_mqttClient is not null)
            {
                await _mqttClient.PublishAsync("delivered", messageDeliveredAcknowledgement);
            }
        }
        catch (Exception ex)
        {
            _exceptionHandler.HandleAsWarning(ex, $"Could not notify of delivered message: {messageId}");
        }
    }

    private async Task NotifyBrokerOfUserInteractedMessage(string messageId)
    {
        try
        {
            var userInteractedAcknowledgement = new NotificationCenterUserInteractedAck
            {
                MessageId = messageId,
                TrackType = NotificationInteractionType.Processed
            };

            if (_mqttClient is not null)
            {
                await _mqttClient.PublishAsync("ack", userInteractedAcknowledgement);
            }
        }
        catch (Exception ex)
        {
            _exceptionHandler.HandleAsWarning(ex, $"Could not notify of user interacted message: {messageId}");
        }
    }

    private void OnMqttDisconnected(object? sender, EventArgs e)
    {
        // PersistentMqttClient raises this for the authentication-related result codes, so a fresh
        // client with new credentials is built.
        StartBackOffGenerator();
    }

    /// <summary>
    /// Runs when MediatR publishes that the current user was set, which starts or restarts the
    /// connection loop.
    /// </summary>
    public Task Handle(CurrentUserSetMessage notification, CancellationToken cancellationToken)
    {
        StartBackOffGenerator();

        return Task.CompletedTask;
    }

    /// <summary>
    /// The interval starts at 2 seconds and doubles after each tick up to a 600-second cap: 2, 4,
    /// 8, …, 512, then 600, because Math.Min(1024, 600) is 600. Each tick runs one connection
    /// attempt; Where drops failures and Take(1) ends the loop on the first success.
    /// </summary>
    private void StartBackOffGenerator()
    {
        // Disposing first keeps a single loop alive when the user is set again or another
        // disconnect arrives.
        _currentSubscription?.Dispose();

#pragma warning disable VSTHRD101 // because if we had a CancellationToken instead, the ObserveVariableIntervalAsync would not restart after disposing the current subscription.
        _currentSubscription = NlObservable
            .VariableInterval(
                2,
                secs => Math.Min(secs * 2, 600),
                s => TimeSpan.FromSeconds(s),
                _provider.Default,
                CancellationToken.None)
            .SelectAwait((_, ct) => InitializeMqttConnection(ct))
            .Where(x => x)
            .Take(1)
            .Subscribe();
#pragma warning restore
    }

    /// <summary>
    /// The loop is stopped before the client is disposed, so no later tick builds a new client
    /// afterwards.
    /// </summary>
    public async ValueTask DisposeAsync()
    {
        _currentSubscription?.Dispose();

        if (_mqttClient is not null)
        {
            await _mqttClient.DisposeAsync();
        }
    }
}
