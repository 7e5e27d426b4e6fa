/*
 * Static helpers that build Microsoft.Extensions.Logging loggers routed to NLog.
 */
using Microsoft.Extensions.Logging;
using NLog.Extensions.Logging;

namespace EvriLix.Logging.Services;

public static class LoggerProvider
{
    public static ILogger<T> CreateLogger<T>()
    {
        // Each call builds a new LoggerFactory with only the NLog provider added.
        var loggerFactory = LoggerFactory.Create(builder =>
        {
            builder.AddNLog();
        });

        return loggerFactory.CreateLogger<T>();
    }

    public static ILogger CreateLogger(string loggerName)
    {
        var loggerFactory = LoggerFactory.Create(builder =>
        {
            builder.AddNLog();
        });

        return loggerFactory.CreateLogger(loggerName);
    }

    public static ILoggerFactory CreateLoggerFactory()
    {
        return LoggerFactory.Create(builder =>
        {
            builder.AddNLog();
        });
    }
}
