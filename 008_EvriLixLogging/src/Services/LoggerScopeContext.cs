/*
 * Adapts ILoggerScopeContext to NLog's ScopeContext. Disposing the returned handle removes the
 * pushed property.
 */
using NLog;
using EvriLix.Shared.Contracts.Logging;

namespace EvriLix.Logging.Services;

internal class LoggerScopeContext : ILoggerScopeContext
{
    public IDisposable PushProperty<TValue>(string key, TValue value)
    {
        return ScopeContext.PushProperty(key, value);
    }
}
