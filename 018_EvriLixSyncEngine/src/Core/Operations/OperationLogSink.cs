/*
 * Keeps every appended log line in one growing buffer and republishes the whole accumulated text
 * after each append. The buffer is never trimmed, so each emission carries the full log so far.
 */
using System.Text;
using Microsoft.Extensions.Logging;
using R3;

namespace EvriLix.SyncEngine.Core.Operations;

/// <summary>
/// In-memory sink that accumulates log lines and exposes them as an observable stream.
/// Written to by <see cref="OperationLogDecorator{T}"/>.
/// </summary>
internal class OperationLogSink
{
    /// <summary>
    /// Starts with an empty string, so a new subscriber gets the current text at once.
    /// </summary>
    private readonly BehaviorSubject<string> _logs = new("");
    private readonly StringBuilder _sb = new();
    private readonly Lock _lock = new();

    public Observable<string> Logs => _logs.AsObservable();

    public void Append(LogLevel logLevel, string message, Exception? exception)
    {
        string snapshot;

        using (_lock.EnterScope())
        {
            // For example, Warning with "x" appends "WARNING: x".
            _sb.Append(logLevel.ToString("G").ToUpper());
            _sb.Append(": ");
            _sb.AppendLine(message);

            if (exception != null)
            {
                _sb.Append("EXCEPTION ");
                _sb.Append(exception.GetType().Name);
                _sb.Append(": ");
                _sb.AppendLine(exception.Message);
            }

            // The snapshot is taken inside the lock, but it is published outside the lock.
            snapshot = _sb.ToString();
        }

        _logs.OnNext(snapshot);
    }
}
