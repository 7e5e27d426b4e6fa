/*
 * Writes each exception to a logger whose category is the source type's full name, at the log
 * level matching the severity.
 */
using System;
using Microsoft.Extensions.Logging;
using EvriLix.Exceptions.Contracts;
using EvriLix.Shared.Data;
using EvriLix.Shared.Data.Enums;
using EvriLix.Shared.Data.Models;

namespace EvriLix.Exceptions.Services.SubHandlers
{
    internal class LogHandler : ISubHandler
    {
        private readonly ILoggerFactory _loggerFactory;

        public LogHandler(ILoggerFactory loggerFactory)
        {
            _loggerFactory = loggerFactory;
        }

        public void Handle(Exception exception, ExceptionHandlerOptions options)
        {
            // Falls back to the "LogHandler" category when the non-generic ExceptionHandler leaves
            // ExceptionSourceType null; a logger is created on every call.
            var logger = _loggerFactory.CreateLogger(options.ExceptionSourceType?.FullName ?? "LogHandler");

            switch (options.Severity)
            {
                case ExceptionSeverity.Debug:
                    // DisplayMessage is passed as the message template, so it is the text that
                    // appears alongside the exception.
                    logger.LogDebug(exception, options.DisplayMessage);
                    return;
                case ExceptionSeverity.Info:
                    logger.LogInformation(exception, options.DisplayMessage);
                    return;
                case ExceptionSeverity.Warning:
                    logger.LogWarning(exception, options.DisplayMessage);
                    return;
                case ExceptionSeverity.Error:
                    logger.LogError(exception, options.DisplayMessage);
                    return;
                case ExceptionSeverity.Critical:
                    logger.LogCritical(exception, options.DisplayMessage);
                    return;
                // Severities outside the enum are logged as Information rather than dropped.
                default:
                    logger.LogInformation(exception, options.DisplayMessage);
                    return;
            }
        }
    }
}
