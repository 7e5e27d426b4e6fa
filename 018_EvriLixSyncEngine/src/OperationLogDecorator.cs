using Microsoft.Extensions.Logging;

namespace EvriLix.SyncEngine;

#pragma warning disable CA1848
/// <summary>
/// ILogger&lt;T&gt; wrapper that forwards each enabled entry to the inner logger and also appends
/// the formatted message to the operation's sink. Levels the inner logger has disabled reach
/// neither of them. Scopes pass straight through to the inner logger.
/// </summary>
internal class OperationLogDecorator<T> : ILogger<T>
{
    private readonly ILogger<T> _inner;
    private readonly OperationLogSink _sink;

    public OperationLogDecorator(ILogger<T> inner, OperationLogSink sink)
    {
        _inner = inner;
        _sink = sink;
    }

    public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception? exception,
        Func<TState, Exception?, string> formatter)
    {
        if (!_inner.IsEnabled(logLevel))
            return;
        _inner.Log(logLevel, eventId, state, exception, formatter);
        var message = formatter(state, exception);
        _sink.Append(logLevel, message, exception);
    }

    public bool IsEnabled(LogLevel logLevel) => _inner.IsEnabled(logLevel);

    public IDisposable? BeginScope<TState>(TState state) where TState : notnull
    {
        return _inner.BeginScope(state);
    }
}
#pragma warning restore CA1848
