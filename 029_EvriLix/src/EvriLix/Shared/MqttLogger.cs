/*
 * Adapts MQTTnet's logger interface to Microsoft.Extensions.Logging, mapping MQTTnet levels and
 * prefixing each message with its source in brackets.
 */
using System;
using Microsoft.Extensions.Logging;
using MQTTnet.Diagnostics.Logger;

namespace EvriLix.Shared
{
    internal class MqttLogger : IMqttNetLogger
    {
        private readonly ILogger<MqttLogger> _logger;

        public MqttLogger(ILogger<MqttLogger> logger)
        {
            _logger = logger;
        }

        public void Publish(MqttNetLogLevel logLevel, string? source, string? message, object[]? parameters, Exception? exception)
        {
            // Verbose becomes Debug, and any unlisted level falls back to Information. The built
            // text is passed as the message template, so any placeholders in it are filled from
            // parameters.
            _logger.Log(
                logLevel switch
                {
                    MqttNetLogLevel.Verbose => LogLevel.Debug,
                    MqttNetLogLevel.Info => LogLevel.Information,
                    MqttNetLogLevel.Warning => LogLevel.Warning,
                    MqttNetLogLevel.Error => LogLevel.Error,
                    _ => LogLevel.Information,
                },
                exception,
                $"[{source}] {message}",
                parameters);
        }

        /// <summary>
        /// Always true, so MQTTnet hands over every message and level filtering is left to the
        /// ILogger configuration.
        /// </summary>
        public bool IsEnabled => true;
    }
}
