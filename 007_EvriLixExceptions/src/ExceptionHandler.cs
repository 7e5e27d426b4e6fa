/*
 * Turns an exception and a severity into an options object and passes both to each registered
 * sub-handler in order. The severity entry points build options through the options builder. When
 * no message is given, they use the exception's own message with file paths scrubbed. Cancellation
 * exceptions are only logged, at a level matching the severity, and go no further. Failures inside
 * the pipeline are caught and logged with the original exception instead of propagating.
 */
using Microsoft.Extensions.Logging;

using EvriLix.Shared.Contracts;
using EvriLix.Shared.Core;
using EvriLix.Shared.Core.Services;
using EvriLix.Shared.Data;

namespace EvriLix.Exceptions;

internal class ExceptionHandler : IExceptionHandler, Shared.Contracts.Exceptions.IExceptionHandler
{
    private readonly ISubHandler[] _handlers;
    private readonly ILogger<ExceptionHandler> _logger;

    public ExceptionHandler(ISubHandler[] handlers, ILogger<ExceptionHandler> logger)
    {
        _handlers = handlers;
        _logger = logger;
    }

    public virtual void Handle(Exception exception, ExceptionHandlerOptions options)
    {
        try
        {
            // TaskCanceledException derives from OperationCanceledException, so the second pattern
            // alone already matches both. A severity outside the mapped values becomes
            // LogLevel.None, which writes nothing.
            if (exception is TaskCanceledException or OperationCanceledException)
            {
                var logLevel = options.Severity switch
                {
                    ExceptionSeverity.Debug => LogLevel.Debug,
                    ExceptionSeverity.Info => LogLevel.Information,
                    ExceptionSeverity.Warning => LogLevel.Warning,
                    ExceptionSeverity.Error => LogLevel.Error,
                    ExceptionSeverity.Critical => LogLevel.Critical,
                    _ => LogLevel.None
                };

                _logger.Log(
                    logLevel,
                    "Exception handler received {name} from {source}, skipping",
                    exception.GetType().Name,
                    options.ExceptionSourceType?.FullName);

                return;
            }

            // An exception that was created but never thrown has a null StackTrace. Such an
            // exception is replaced by the helper's result before any sub-handler sees it.
            if (exception.StackTrace is null)
            {
                exception = ExceptionHelper.RethrowWithEmptyCallstack(exception);
            }

            // Sub-handlers run in array order. A throw from one skips the rest and lands in the
            // catch below.
            foreach (var subHandler in _handlers)
            {
                subHandler.Handle(exception, options);
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Exception encountered while handling another exception");
            _logger.LogError(exception, "Original exception that could not be logged");
        }
    }

    public void HandleAsDebug(Exception exception, string? message = null)
    {
        var options = GetOptions(exception, message, ExceptionSeverity.Debug);
        Handle(exception, options);
    }

    public void HandleAsInfo(Exception exception, string? message = null)
    {
        var options = GetOptions(exception, message, ExceptionSeverity.Info);
        Handle(exception, options);
    }

    public void HandleAsWarning(Exception exception, string? message = null)
    {
        var options = GetOptions(exception, message, ExceptionSeverity.Warning);
        Handle(exception, options);
    }

    /// <summary>
    /// Options are rebuilt by hand here. ShowCrashHandler is always false, even when critical is
    /// true, and ShowNotification follows showMessage. For example, critical=true gives Critical
    /// severity with no crash handler, while SendBugReport still comes from Error (true).
    /// </summary>
    public void HandleAsError(Exception exception, string? message = null, bool writeToLog = true, bool showMessage = true, bool critical = false)
    {
        var options = GetOptions(exception, message, ExceptionSeverity.Error, writeToLog);
        Handle(exception, new ExceptionHandlerOptions
        {
            DisplayMessage = options.DisplayMessage,
            SendBugReport = options.SendBugReport,
            ShowNotification = showMessage,
            ShowCrashHandler = false,
            Severity = critical ? ExceptionSeverity.Critical : ExceptionSeverity.Error,
            WriteToLog = writeToLog,
        });
    }

    /// <summary>
    /// The shared-contracts interface forwards here with the default flags: log, notify, not
    /// critical.
    /// </summary>
    void Shared.Contracts.Exceptions.IExceptionHandler.HandleAsError(Exception exception, string? message) =>
        HandleAsError(exception, message);

    public void HandleAsCritical(Exception exception, string? message = null)
    {
        var options = GetOptions(exception, message, ExceptionSeverity.Critical);
        Handle(exception, options);
    }

    private ExceptionHandlerOptions GetOptions(
        Exception exception,
        string? message,
        ExceptionSeverity severity,
        bool writeToLog = true)
    {
        // A supplied message is used unchanged; only the exception's own message passes through
        // file-path scrubbing.
        return ExceptionHandlerOptionsBuilder.GetOptions(message ?? ObfuscateMessage(exception.Message), severity, writeToLog);
    }

    private string ObfuscateMessage(string message)
    {
        return FilePathsObfuscator.ObfuscateFilePaths(message);
    }
}
