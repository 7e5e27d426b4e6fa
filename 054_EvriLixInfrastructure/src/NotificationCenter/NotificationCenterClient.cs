/*
 * Connects this machine's app to an MQTT broker as the signed-in user and turns broker messages
 * addressed to that user into calls on event handlers. Each user change either computes a
 * per-user, per-machine id, gets a broker token from the API and connects, or clears the id and
 * disconnects. The MQTT client also calls SubscribeAsync to reconnect. Each received payload is
 * parsed and checked against the id. It is then acknowledged as delivered and recorded in history,
 * and any event it carries is acknowledged as processed and passed to a handler resolved from the
 * container by event type.
 */
using System;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using Autofac;
using DeviceId;
using DeviceId.Windows;
using Newtonsoft.Json;
using EvriLix.Api.Contracts;
using EvriLix.Core.Contracts;
using EvriLix.Core.Extensions;
using EvriLix.Core.Settings;
using EvriLix.Core.UserSession;
using EvriLix.Data.Defaults;
using EvriLix.Infrastructure.MqttClient.Contracts;
using EvriLix.Infrastructure.NotificationCenter.Contracts;
using EvriLix.Infrastructure.NotificationCenter.Enums;
using EvriLix.Infrastructure.NotificationCenter.EventArgs;
using EvriLix.Infrastructure.NotificationCenter.Models;
using EvriLix.Logging.Interfaces;

namespace EvriLix.Infrastructure.NotificationCenter
{
    public class NotificationCenterClient : INotificationCenterClient
    {
        private readonly IMqttClient _mqttClient;
        private readonly IMelranexLogger _logger;
        private readonly IApiClient _apiClient;
        private readonly ICurrentUser _currentUser;
        private readonly INotificationCenterHistory _history;
        private readonly IComponentContext _componentContext;

        /// <summary>
        /// Used both as the identity for the broker token and connection and as the filter for
        /// incoming messages; empty after sign-out.
        /// </summary>
        private string _uniqueAppUserId;
        /// <summary>
        /// Stops overlapping subscribe attempts, for example a reconnect callback arriving while a
        /// user change is still connecting.
        /// </summary>
        private bool _isSubscribing;

        #region Topics

        // Windows topic
        private const string WindowsTopic = "windows";

        // CloudFilesSync topic
        private const string CloudFilesSyncTopic = "cloud_sync";

        // ItemShare topic
        private const string ItemShareTopic = "item_share";

        // Vault operations topic
        private const string VaultOperationsTopic = "vault_operation";
        #endregion

        public NotificationCenterClient(IMqttClient mqttClient,
            INotificationCenterHistory history,
            ICurrentUser currentUser,
            IApiClient apiClient,
            IComponentContext componentContext,
            IMelranexLogger logger)
        {
            _mqttClient = mqttClient;
            _mqttClient.SetReconnectHandler(SubscribeAsync);
            _mqttClient.MqttMessageReceived += OnMqttMessageReceived;
            // The app version string serves as a topic name next to the fixed topics.
            _mqttClient.SetSubscribeTopics(new[]
            {
                WindowsTopic,
                CloudFilesSyncTopic,
                SettingsManager.GetAppVersion(),
                ItemShareTopic,
                VaultOperationsTopic
            });

            _history = history;

            _currentUser = currentUser;
            _apiClient = apiClient;

            // Every user update re-runs the connect or disconnect decision.
            _currentUser.UserUpdated += (s, e) => { OnUserChanged(); };

            _componentContext = componentContext;

            _logger = logger;
        }

        public async Task OnUserChanged()
        {
            if (_currentUser.IsAuthenticated)
            {
                _uniqueAppUserId = UniqueMachineUserIdGenerator.GetUniqueAppUserId(_currentUser.User);

                await SubscribeAsync();
            }
            else
            {
                _uniqueAppUserId = string.Empty;
                await _mqttClient.DisconnectAsync();
            }
        }

        private async Task SubscribeAsync()
        {
            // A connected client or an attempt already running makes this call do nothing.
            if (_isSubscribing || _mqttClient.IsConnected)
            {
                return;
            }

            _isSubscribing = true;

            try
            {
                // One token source bounds the token request and the connect together, so both
                // share a single LongTimeoutTime budget.
                using (var subscribeCancellationToken = new CancellationTokenSource(Constants.LongTimeoutTime))
                {
                    var mqttBrokerResult =
                        await _apiClient.CreateTokenForNC(_uniqueAppUserId, subscribeCancellationToken.Token);

                    // A failed token result ends the attempt without connecting or logging; the
                    // finally block still clears the flag.
                    if (!mqttBrokerResult.Success) return;

                    await _mqttClient.ConnectAsync(mqttBrokerResult.Value, _uniqueAppUserId, subscribeCancellationToken.Token);
                }
            }
            catch (Exception e)
            {
                // Errors, including cancellation on timeout, are logged and not rethrown.
                _logger.Error($"NotificationCenterClient: failed to create token", e);
            }
            finally
            {
                // Cleared in every case so a later user change or reconnect can try again.
                _isSubscribing = false;
            }
        }

        private void OnMqttMessageReceived(object sender, MqttMessageReceivedEventArgs e)
        {
            try
            {
                // A payload that is missing Message, Data or Metadata throws here or on the next
                // line and is logged as a parse failure.
                var mqttMessage = JsonConvert.DeserializeObject<NotificationCenterPayload>(e.Payload);

                // Topics are shared, so messages for other targets can arrive here; those are only
                // logged.
                bool isCurrentMessage = mqttMessage.Message.Data.Metadata.TargetUid == _uniqueAppUserId;

                if (isCurrentMessage)
                {
                    ProcessNotification(e, mqttMessage);
                    return;
                }
                _logger.Info("NotificationCenterClient: Message received for wrong subscriber. Current " + _uniqueAppUserId + ". Message subscriber: " + mqttMessage.Message.Data.Metadata.TargetUid);
            }
            catch (Exception exception)
            {
                _logger.Error($"NotificationCenterMqttClient: Failed to parse message", exception);
            }
        }

        private void ProcessNotification(MqttMessageReceivedEventArgs e, NotificationCenterPayload payload)
        {
            var messageId = payload.Message.Data.Metadata.MessageId;
            // The delivery ack goes out for every matching message, including ones without an
            // event.
            NotifyBrokerOfDeliveredMessage(messageId);

            _history.AddNewNotification(new NotificationCenterHistoryItem(messageId));

            var receivedEvent = payload.Message.Data.Event;
            if (receivedEvent != null)
            {
                ProcessEvent(receivedEvent, messageId);

            }
        }

        private void ProcessEvent(Event receivedEvent, string messageId)
        {
            // The processed ack is sent before the handler runs, so it goes out even if resolving
            // or handling fails.
            NotifyBrokerOfUserInteractedMessage(messageId, NotificationInteractionEnum.Processed);
            try
            {
                var eventType = receivedEvent.Type.GetClassType();
                // ResolveOptional yields null for an unregistered type, and the cast yields null
                // for a non-handler; in either case the event is dropped without logging.
                var handler = _componentContext.ResolveOptional(eventType) as INotificationCenterEventHandler;
                handler?.ProcessEvent(receivedEvent);
            }
            catch (Exception e)
            {
                _logger.Error("Error occured while resolving the notification handler", e);
            }
        }

        private async Task NotifyBrokerOfDeliveredMessage(string messageId)
        {
            var deliveryConfirmationAck = new NCDeliveryConfirmationAck(messageId);
            // Delivery confirmations are published on the "delivered" topic, interaction acks on
            // "ack".
            await _mqttClient.PublishAsync("delivered", deliveryConfirmationAck);
        }

        /// <summary>
        /// Public so code outside this class can report other interaction types for a message id.
        /// </summary>
        public async Task NotifyBrokerOfUserInteractedMessage(string messageId, NotificationInteractionEnum interactionType)
        {
            var ncUserInteractedAck = new NCUserInteractedAck(messageId, interactionType);
            await _mqttClient.PublishAsync("ack", ncUserInteractedAck);
        }
    }
}
