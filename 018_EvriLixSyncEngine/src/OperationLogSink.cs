/*
 * Collects one operation's log text up to a line cap and exposes it as an observable of full-text
 * snapshots.
 */
using System.Text;
using Microsoft.Extensions.Logging;
using R3;

namespace EvriLix.SyncEngine;

internal class OperationLogSink
{
    private const int MaxLines = 500;

    private readonly Subject<Unit> _appended = new();
    private readonly StringBuilder _sb = new();
    private readonly Lock _lock = new();
    private int _lineCount;

    /// <summary>
    /// Each subscriber first receives the current text, then a new full snapshot after every Append
    /// that writes something.
    /// </summary>
    public Observable<string> Logs => _appended
        .Select(_ => Snapshot())
        .Prepend(Snapshot());

    public void Append(LogLevel logLevel, string message, Exception? exception)
    {
        lock (_lock)
        {
            // Entries 1 to 500 are written. The 501st writes a truncation notice instead, and
            // every later entry is dropped.
            if (_lineCount > MaxLines)
                return;

            _lineCount++;
            if (_lineCount > MaxLines)
            {
                _sb.AppendLine($"... log truncated after {MaxLines} lines");
            }
            else
            {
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
            }
        }

        // The notification is raised outside the lock and only when text was added; dropped
        // entries return before reaching it.
        _appended.OnNext(Unit.Default);
    }

    private string Snapshot()
    {
        lock (_lock)
            return _sb.ToString();
    }
}
