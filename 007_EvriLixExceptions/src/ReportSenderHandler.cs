/*
 * When SendBugReport is set, forwards the exception and its source type name to the bug-report
 * logger, choosing the call by severity.
 */
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Data;

namespace EvriLix.Exceptions;

public class ReportSenderHandler : ISubHandler
{
    private readonly IBugsnagErrorLogger _bugsnagLogger;

    public ReportSenderHandler(IBugsnagErrorLogger bugsnagLogger)
    {
        _bugsnagLogger = bugsnagLogger;
    }

    public void Handle(Exception exception, ExceptionHandlerOptions options)
    {
        if (!options.SendBugReport)
        {
            return;
        }

        var sourceName = options.ExceptionSourceType?.FullName;
        switch (options.Severity)
        {
            // Debug arrives here only if a caller sets SendBugReport itself, since the options
            // builder turns reports off for Debug. It is sent as info.
            case ExceptionSeverity.Info:
            case ExceptionSeverity.Debug:
                _bugsnagLogger.Info(exception, sourceName);
                break;

            case ExceptionSeverity.Warning:
                _bugsnagLogger.Warning(exception, sourceName);
                break;

            case ExceptionSeverity.Error:
                _bugsnagLogger.Error(exception, sourceName);
                break;

            case ExceptionSeverity.Critical:
                _bugsnagLogger.Unhandled(exception, sourceName);
                break;

            // Unknown severities are reported as info.
            default:
                _bugsnagLogger.Info(exception, sourceName);
                break;
        }
    }
}
