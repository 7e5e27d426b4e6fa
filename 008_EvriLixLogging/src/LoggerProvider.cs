/*
 * Creates NLog-backed Microsoft.Extensions.Logging objects; every call builds a fresh
 * LoggerFactory with the NLog provider added, then returns it or a logger made from it.
 */
using Microsoft.Extensions.Logging;
using NLog.Extensions.Logging;

namespace EvriLix.Logging;

public static class LoggerProvider
{
    public static ILogger<T> CreateLogger<T>()
    {
        return LoggerFactory.Create(builder => { builder.AddNLog(); }).CreateLogger<T>();
    }

    public static ILogger CreateLogger(string loggerName)
    {
        return LoggerFactory.Create(builder => { builder.AddNLog(); }).CreateLogger(loggerName);
    }

    public static ILoggerFactory CreateLoggerFactory()
    {
        return LoggerFactory.Create(builder => { builder.AddNLog(); });
    }
}
