/*
 * Adapts MQTTnet's logging to Microsoft.Extensions.Logging: Verbose maps to Debug, unknown levels
 * fall back to Information, and each entry is prefixed with its source in brackets. IsEnabled
 * reports true, leaving filtering to the configured ILogger.
 */
using Microsoft.Extensions.Logging;
using MQTTnet.Diagnostics.Logger;

namespace EvriLix.Shared.Services.Mqtt;

internal class MqttLogger : IMqttNetLogger
{
    private readonly ILogger<MqttLogger> _logger;

    public MqttLogger(ILogger<MqttLogger> logger)
    {
        _logger = logger;
    }

    public void Publish(
        MqttNetLogLevel logLevel,
        string source,
        string message,
        object?[]? parameters,
        Exception? exception)
    {
        LogLevel evriLixLogLevel = logLevel switch
        {
            MqttNetLogLevel.Verbose => LogLevel.Debug,
            MqttNetLogLevel.Info => LogLevel.Information,
            MqttNetLogLevel.Warning => LogLevel.Warning,
            MqttNetLogLevel.Error => LogLevel.Error,
            _ => LogLevel.Information
        };

        _logger.Log(evriLixLogLevel, exception, $"[{source}] {message}", parameters);
    }

    public bool IsEnabled => true;
}
