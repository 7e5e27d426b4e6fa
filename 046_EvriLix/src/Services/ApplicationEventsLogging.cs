/*
 * Hooks application lifecycle events to the shared logger so startup, normal exit and unhandled
 * dispatcher exceptions are written to the log. Configure must run before the app raises Startup,
 * or the boot line is never logged.
 */
using System;
using System.Windows;
using System.Windows.Threading;
using EvriLix.Core.Functional;
using EvriLix.Logging;
using EvriLix.Logging.Interfaces;

namespace EvriLix.Services
{
    public static class ApplicationEventsLogging
    {
        private static readonly IMelranexLogger _logger = MelranexLoggerInitializer.GetInstance();

        public static void Configure(App app)
        {
            app.Startup += LogStartupMessage;
            app.Exit += LogExitMessage;
            app.DispatcherUnhandledException += LogUnhandledException;
        }

        private static void LogStartupMessage(object sender, StartupEventArgs e)
        {
            // The bit count reflects the operating system, not the current process.
            _logger.Info("= Booting EvriLix version:" +
                         string.Format($" {ApplicationSettings.AssemblyVersion} ") +
                         "os: " + ApplicationSettings.OSVersionString + " " +
                         string.Format($"{(Environment.Is64BitOperatingSystem ? 64 : 32)} bit ="));
        }

        private static void LogExitMessage(object sender, ExitEventArgs e)
        {
            _logger.Info($"Exiting gracefully. Exit code {e.ApplicationExitCode}");
        }
        private static void LogUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            // An aggregate is logged once as a whole. Flatten then unwraps nested aggregates so
            // each leaf inner exception gets its own Fatal entry.
            if (e.Exception is AggregateException aggregateException)
            {
                _logger.Fatal(aggregateException, "Aggregate exception occurred");
                foreach (Exception aggregateInnerException in aggregateException.Flatten().InnerExceptions)
                {
                    _logger.Fatal(aggregateInnerException);
                }
            }
            else
            {
                // This handler never sets Handled, so WPF's default unhandled-exception handling
                // continues after logging.
                _logger.Fatal(e.Exception);
            }
        }
    }
}
