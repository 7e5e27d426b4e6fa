/*
 * For Critical exceptions, flushes pending bug reports and then asks the app to restart.
 */
using System;
using EvriLix.Exceptions.Contracts;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Contracts.Logging;
using EvriLix.Shared.Data;
using EvriLix.Shared.Data.Models;

namespace EvriLix.Exceptions.Services.SubHandlers
{
    public class CrashHandler : ISubHandler
    {
        /// <summary>
        /// Lazy, so the restarter is resolved only when a crash is actually handled.
        /// </summary>
        private readonly Lazy<IAppRestarter> _appRestarter;
        private readonly IBugsnagErrorLogger _bugsnagLogger;

        public CrashHandler(Lazy<IAppRestarter> appRestarter, IBugsnagErrorLogger bugsnagLogger)
        {
            _appRestarter = appRestarter;
            _bugsnagLogger = bugsnagLogger;
        }

        public void Handle(Exception exception, ExceptionHandlerOptions options)
        {
            if (!options.ShowCrashHandler)
                return;

            // The flush comes first and waits at most three seconds, so queued reports can go out
            // before the restart request. Any failure is swallowed, so it never reaches
            // ExceptionHandler's catch and its error logging.
            try
            {
                _bugsnagLogger.FlushReports(_reportFlushTimeout);
                _appRestarter.Value.RequestRestartPostError("PostCrash");
            }
            catch
            {
                // ignored
            }
        }

        private static readonly TimeSpan _reportFlushTimeout = TimeSpan.FromSeconds(3);
    }
}
