/*
 * Writes the exception at a level matching the severity, unless WriteToLog is false. The logger is
 * named after the source type, or after LogHandler when no source type is set.
 */
using Microsoft.Extensions.Logging;

using EvriLix.Shared.Data;

namespace EvriLix.Exceptions;

internal class LogHandler : ISubHandler
{
    private readonly ILoggerFactory _loggerFactory;

    public LogHandler(ILoggerFactory loggerFactory)
    {
        _loggerFactory = loggerFactory;
    }

    public void Handle(Exception exception, ExceptionHandlerOptions options)
    {
        if (options.WriteToLog == false)
        {
            return;
        }

        var logger = _loggerFactory.CreateLogger(options.ExceptionSourceType?.FullName ?? nameof(LogHandler));

        switch (options.Severity)
        {
            case ExceptionSeverity.Debug:
                // DisplayMessage is passed as the message template, so any braces in it are read
                // as placeholders.
                logger.LogDebug(exception, options.DisplayMessage);
                break;

            case ExceptionSeverity.Info:
                logger.LogInformation(exception, options.DisplayMessage);
                break;

            case ExceptionSeverity.Warning:
                logger.LogWarning(exception, options.DisplayMessage);
                break;

            case ExceptionSeverity.Error:
                logger.LogError(exception, options.DisplayMessage);
                break;

            case ExceptionSeverity.Critical:
                logger.LogCritical(exception, options.DisplayMessage);
                break;

            // Severities outside the named values fall back to information level.
            default:
                logger.LogInformation(exception, options.DisplayMessage);
                break;
        }
    }
}
