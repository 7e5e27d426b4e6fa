/*
 * Adapts ILoggerScopeContext to NLog's ScopeContext; disposing the returned handle removes the
 * pushed property.
 */
using System;
using NLog;
using EvriLix.Shared.Contracts;

namespace EvriLix.Logging;

internal class LoggerScopeContext : ILoggerScopeContext
{
    public IDisposable PushProperty<TValue>(string key, TValue value)
    {
        return ScopeContext.PushProperty(key, value);
    }
}
