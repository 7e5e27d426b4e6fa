using Microsoft.Extensions.Logging;

namespace EvriLix.SyncEngine.Core.Operations;

/// <summary>
/// Wraps an <see cref="ILogger{T}"/> and forwards every log entry to the <see cref="OperationLogSink"/>
/// so it can be displayed without tapping into the underlying log provider.
/// </summary>
internal class OperationLogDecorator<T>(ILogger<T> inner, OperationLogSink sink) : ILogger<T>
{
    public void Log<TState>(
        LogLevel logLevel,
        EventId eventId,
        TState state,
        Exception? exception,
        Func<TState, Exception?, string> formatter)
    {
        // The inner logger gets the entry first, so the sink is written whether or not the
        // provider has the level enabled.
        inner.Log(logLevel, eventId, state, exception, formatter);
        // The formatter is called again here rather than sharing the inner logger's string.
        sink.Append(logLevel, formatter(state, exception), exception);
    }

    public bool IsEnabled(LogLevel logLevel) => inner.IsEnabled(logLevel);

    public IDisposable? BeginScope<TState>(TState state)
        where TState : notnull
        => inner.BeginScope(state);
}
