/*
 * Sends the exception to the Bugsnag error logger when the options ask for a bug report, choosing
 * the logger method by severity.
 */
using System;
using EvriLix.Exceptions.Contracts;
using EvriLix.Shared.Contracts.Logging;
using EvriLix.Shared.Data;
using EvriLix.Shared.Data.Enums;
using EvriLix.Shared.Data.Models;

namespace EvriLix.Exceptions.Services.SubHandlers
{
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
                return;

            // The value is null when no source type was set; the ! only silences the nullable
            // warning, so null is passed on as is.
            var sourceType = options.ExceptionSourceType?.FullName!;
            switch (options.Severity)
            {
                // Debug never gets here through the options builder, which sets SendBugReport
                // false for it, but it is reported as Info if the options say otherwise.
                case ExceptionSeverity.Debug:
                case ExceptionSeverity.Info:
                    _bugsnagLogger.Info(exception, sourceType);
                    return;
                case ExceptionSeverity.Warning:
                    _bugsnagLogger.Warning(exception, sourceType);
                    return;
                case ExceptionSeverity.Error:
                    _bugsnagLogger.Error(exception, sourceType);
                    return;
                // Critical is sent through Unhandled; the same severity makes CrashHandler flush
                // reports and request a restart.
                case ExceptionSeverity.Critical:
                    _bugsnagLogger.Unhandled(exception, sourceType);
                    return;
                default:
                    _bugsnagLogger.Info(exception, sourceType);
                    return;
            }
        }
    }
}
