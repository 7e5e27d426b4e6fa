using Microsoft.Extensions.Logging;
using MQTTnet;
using MQTTnet.Exceptions;
using MQTTnet.Formatter;
using MQTTnet.Protocol;
using EvriLix.Shared.Contracts.Exceptions;
using EvriLix.Shared.Contracts.Mqtt;
using EvriLix.Shared.Core.Extensions;
using EvriLix.Shared.Models.Mqtt;
using System.Net.Security;
using System.Security.Authentication;
using System.Text;

namespace EvriLix.Shared.Services.Mqtt;

/// <summary>
/// Wraps one MQTTnet client, subscribing on every connect and reconnecting itself after an ordinary
/// drop.
/// </summary>
internal class PersistentMqttClient : IPersistentMqttClient
{
    /// <summary>
    /// Drives the reconnect delay and is reset to 0 only after a successful reconnect.
    /// </summary>
    private int _reconnectCounter;
    private readonly IMqttClient _mqttNet;
    private readonly IExceptionHandler<PersistentMqttClient> _exceptionHandler;
    private readonly ILogger<PersistentMqttClient> _logger;
    /// <summary>
    /// Set only after a successful subscribe; until then disconnects are ignored and reconnect is
    /// left to the caller.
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

        _mqttNet.ApplicationMessageReceivedAsync += OnMessageReceived;
        _mqttNet.DisconnectedAsync += OnDisconnected;
        _mqttNet.ConnectedAsync += OnConnected;

        SubscriptionTopics = subscriptionTopics;
    }

    public string[] SubscriptionTopics { get; }

    public Task<MqttClientConnectResult> ConnectAsync(
        Uri uri,
        string clientId,
        string userName,
        string password,
        CancellationToken cancellationToken = default)
    {
        // Clean session means the broker keeps no subscriptions, so OnConnected must subscribe
        // again after each connect.
        MqttClientOptions options = new MqttClientOptionsBuilder()
            .WithTcpServer(uri.Host, uri.Port)
            .WithClientId(clientId)
            .WithCredentials(userName, password)
            .WithProtocolVersion(MqttProtocolVersion.V311)
            .WithCleanSession()
            .WithTimeout(Constants.HttpClientConstants.HTTP_CLIENT_REQUEST_TIMEOUT)
            .WithTlsOptions(x =>
            {
                // This shouldn't do anything because we're using SslStream in the `WebSocketChannelAdapter`. It's here just in case.
                x.UseTls()
                    .WithIgnoreCertificateChainErrors(false)
                    .WithIgnoreCertificateRevocationErrors(false)
                    .WithCertificateValidationHandler(ValidateCertificates)
                    .WithSslProtocols(SslProtocols.Tls12 | SslProtocols.Tls13);
            })
            .Build();

        return _mqttNet.ConnectAsync(options, cancellationToken);
    }

    public Task DisconnectAsync(CancellationToken cancellationToken = default)
    {
        return _mqttNet.DisconnectAsync(cancellationToken: cancellationToken);
    }

    public async Task PublishAsync(string topic, object message, CancellationToken cancellationToken = default)
    {
        MqttApplicationMessage applicationMessage = new MqttApplicationMessageBuilder()
            .WithTopic(topic)
            .WithPayload(Encoding.UTF8.GetBytes(message.FromObjectToJson()))
            .WithQualityOfServiceLevel(MqttQualityOfServiceLevel.AtLeastOnce)
            .Build();

        // Published at QoS 1, so the broker may receive an acknowledgement more than once.
        await _mqttNet.PublishAsync(applicationMessage, cancellationToken);
    }

    private bool ValidateCertificates(MqttClientCertificateValidationEventArgs context)
    {
        // Only certificates that passed the standard validation are accepted.
        return context.SslPolicyErrors == SslPolicyErrors.None;
    }

    /// <summary>
    /// Message handling is raised synchronously and the task completes at once, so MQTTnet does not
    /// wait on subscribers.
    /// </summary>
    private Task OnMessageReceived(MqttApplicationMessageReceivedEventArgs arg)
    {
        MessageReceived?.Invoke(this, arg);

        return Task.CompletedTask;
    }

    /// <summary>
    /// Runs after every connect, including reconnects, because a clean session drops earlier
    /// subscriptions.
    /// </summary>
    private async Task OnConnected(MqttClientConnectedEventArgs args)
    {
        try
        {
            var builder = new MqttClientSubscribeOptionsBuilder();

            foreach (string topic in SubscriptionTopics)
            {
                builder.WithTopicFilter(f =>
                    f.WithTopic(topic)
                        .WithAtLeastOnceQoS());
            }

            await _mqttNet.SubscribeAsync(builder.Build());

            _wasConnected = true;
        }
        catch (Exception ex)
        {
            _exceptionHandler.HandleAsWarning(ex, "Failed to subscribe to topics");
        }
    }

    private async Task OnDisconnected(MqttClientDisconnectedEventArgs arg)
    {
        // Exit if the client was never connected, disconnect event
        // came because of a bad connect result, etc...
        // CancelLoginProcess will handle disconnecting right now.
        if (!_wasConnected)
        {
            return;
        }

        // Auth failures are handed to the owner instead of retried here, since the same
        // credentials would fail again.
        if (arg.ConnectResult?.ResultCode is MqttClientConnectResultCode.ClientIdentifierNotValid
            or MqttClientConnectResultCode.BadUserNameOrPassword
            or MqttClientConnectResultCode.NotAuthorized)
        {
            // When we receive these response codes, it means that the Auth0 token expired.
            // That means that we need to either log a user out or attempt to refresh the Auth0
            // access token.
            Disconnected?.Invoke(this, EventArgs.Empty);

            return;
        }

        _logger.LogInformation("MQTT client was disconnected");

        // For some strange reason, MQTTnet doesn't just loop a reconnect when the connection is lost, so we've got to do this manually.
        // Apparently, this acts weirdly when the ManageConnection option is enabled for a single client,
        // which in turn brings us to this custom solution. The connection could not just be made with the
        // ManagedMqttClient, because the `SubscribeAsync` silently acts weird when the client is not connected yet.
        // The library is really weird; nevertheless, this does the trick of reconnecting on a lost connection.
        await Task.Delay(TimeSpan.FromSeconds(Math.Min(Math.Pow(_reconnectCounter++, 2), 600)));
        try
        {
            _logger.LogInformation("Attempting connection for the {counter} time", _reconnectCounter);

            // Reuses the options from the last ConnectAsync, including the original credentials.
            await _mqttNet.ConnectAsync(_mqttNet.Options);

            _logger.LogInformation("MQTT reconnect attempt {counter} successful", _reconnectCounter);
            _reconnectCounter = 0;
        }
        catch (ObjectDisposedException ex)
        {
            _logger.LogWarning(ex, "Tried to reconnect but the MQTT client is disposed.");
        }
        catch (Exception ex) when (ex is not MqttCommunicationException)
        {
            _exceptionHandler.HandleAsWarning(
                ex,
                "The MQTT client lost connection to the broker. The reconnect attempt ended with an exception.");
        }
    }

    /// <summary>
    /// Event handlers are removed before disconnecting so this disconnect does not trigger a
    /// reconnect or reach subscribers.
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
