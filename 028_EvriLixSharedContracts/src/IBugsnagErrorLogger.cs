using System;

namespace EvriLix.Shared.Contracts;

/// <summary>
/// A helper to ensure things like: IBugsnagErrorLogger is initialized and ready when Error/Warning/Info methods are called;
/// <br/>
/// All log exceptions must be async-processed;
/// <br/>
/// Also this shared service should handle graceful shutdown to make sure that we flush remained log entries;
/// </summary>
public interface IBugsnagErrorLogger
{
    /// <summary>
    /// Must be called before Error, Warning, Info or Unhandled.
    /// </summary>
    void Init();

    void Error(Exception ex, string callsite = null);

    void Warning(Exception ex, string callsite = null);

    void Info(Exception ex, string callsite = null);

    /// <summary>
    /// For exceptions that no caller handled, kept apart from the other severity levels.
    /// </summary>
    void Unhandled(Exception ex, string callsite = null);

    /// <summary>
    /// Flush remained pending requests and/or stop the log-writer (if it is possible/needed).
    /// </summary>
    /// <returns>Returns true if the log-writer was finished; Otherwise, returns false (if it is still in progress by other callers)</returns>
    bool StopDelivery();

    /// <summary>
    /// Upload every queued crash report, capped by timeout. First phase of a two-phase shutdown
    /// so the uploader can act on queued work before StopDelivery marks the worker as done.
    /// </summary>
    /// <returns>Status: true = all reports delivered and acknowledged, false = timeout or error.</returns>
    bool FlushReports(TimeSpan timeout);
}
