/*
 * Routes a caught exception through an array of sub-handlers, with one entry point per severity
 * that builds the options for them. Each HandleAsX call turns its severity into flags through
 * ExceptionHandlerOptionsBuilder and then calls the virtual Handle, so the generic subclass can
 * set its type parameter as the source first. Cancellation exceptions are only logged and never
 * reach the sub-handlers. Sub-handlers run in array order on the same options object, and if any
 * one throws, the loop ends and the error is logged here instead of escaping.
 */
using System;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using EvriLix.Exceptions.Contracts;
using EvriLix.Shared.Contracts.Exceptions;
using EvriLix.Shared.Core.Extensions.Exceptions;
using EvriLix.Shared.Core.Services;
using EvriLix.Shared.Data;
using EvriLix.Shared.Data.Enums;
using EvriLix.Shared.Data.Models;

namespace EvriLix.Exceptions.Services
{
    internal class ExceptionHandler : IExceptionHandler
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
                // TaskCanceledException derives from OperationCanceledException, so any
                // cancellation is logged at the mapped level and then dropped.
                if (exception is TaskCanceledException or OperationCanceledException)
                {
                    // A severity outside the enum maps to LogLevel.None, which standard logging
                    // treats as disabled, so nothing is written for it.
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
                        options.ExceptionSourceType?.FullName!
                    );
                    return;
                }

                // A null StackTrace means the exception was created but never thrown; it is
                // replaced by what RethrowWithEmptyCallstack returns before any sub-handler sees
                // it.
                if (exception.StackTrace == null)
                {
                    exception = exception.RethrowWithEmptyCallstack();
                }

                foreach (var handler in _handlers)
                {
                    handler.Handle(exception, options);
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Exception encountered while handling another exception");
                // The original exception is logged second, so it still reaches the log even though
                // the sub-handler chain failed.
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

        public void HandleAsError(Exception exception, string? message = null)
        {
            var options = GetOptions(exception, message, ExceptionSeverity.Error);
            Handle(exception, options);
        }

        public void HandleAsCritical(Exception exception, string? message = null)
        {
            var options = GetOptions(exception, message, ExceptionSeverity.Critical);
            Handle(exception, options);
        }

        private ExceptionHandlerOptions GetOptions(Exception exception, string? message, ExceptionSeverity severity)
        {
            var exceptionMessage = message ?? ObfuscateMessage(exception.Message);

            return ExceptionHandlerOptionsBuilder.GetOptions(exceptionMessage, severity);
        }

        private string ObfuscateMessage(string message)
        {
            return FilePathsObfuscator.ObfuscateFilePaths(message);
        }
    }

    internal class ExceptionHandler<T> : ExceptionHandler, IExceptionHandler<T>
    {
        public ExceptionHandler(ISubHandler[] handlers, ILogger<ExceptionHandler> logger) : base(handlers, logger)
        {
        }

        /// <summary>
        /// Handle is overridden rather than the HandleAsX methods because those call the virtual
        /// Handle, so every path writes typeof(T) into the options; the caller's options object is
        /// changed in place.
        /// </summary>
        public override void Handle(Exception exception, ExceptionHandlerOptions options)
        {
            options.ExceptionSourceType = typeof(T);

            base.Handle(exception, options);
        }
    }
}
