using EvriLix.Shared.Data;
using System;

namespace EvriLix.Shared.Contracts;

/// <summary>
/// Handle all exceptions in one place.
/// Use different severity categories to distinguish serverity.
/// </summary>
public interface IExceptionHandler
{
    /// <summary>
    /// The options select how the exception is handled.
    /// </summary>
    void Handle(Exception exception, ExceptionHandlerOptions options);

    /// <summary>
    /// Write debug message.
    /// </summary>
    void HandleAsDebug(Exception exception, string? message = null);

    /// <summary>
    /// Write info message.
    /// </summary>
    void HandleAsInfo(Exception exception, string? message = null);

    /// <summary>
    /// Write warning message and send log to LogService.
    /// </summary>
    void HandleAsWarning(Exception exception, string? message = null);

    /// <summary>
    /// Write error message, send log to LogService. showMessage: notify the user; critical: log and report it as
    /// critical, still without the crash handler.
    /// </summary>
    void HandleAsError(Exception exception, string? message = null, bool writeToLog = true, bool showMessage = true, bool critical = false);

    /// <summary>
    /// Write fatal error message, send log to LogService.
    /// </summary>
    void HandleAsCritical(Exception exception, string? message = null);
}
