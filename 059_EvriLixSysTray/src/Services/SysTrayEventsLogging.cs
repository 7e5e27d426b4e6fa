/*
 * Sets up tray logging: one shared log service writing daily files at Info level, a startup line,
 * an exit line, and handlers that log unhandled exceptions and show their message to the user.
 * Configure adds every handler with +=, so it belongs at startup and only once; a second call
 * would log and show each exception twice.
 */
using Melranex.Common.Logging;
using Melranex.Common.Logging.Interfaces;
using EvriLix.Core.Functional;
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Melranex.Common.Logging.Enums;
using EvriLix.Data.Languages;
using EvriLix.SystemBase;
using EvriLix.SysTray.Enums;

namespace EvriLix.SysTray.Services
{
    using Application = System.Windows.Forms.Application;

    public static class SysTrayEventsLogging
    {
        private static readonly LogService _logger = new(PathConstants.LogsPath, "systray-${shortdate}.log", LogLevel.Info);

        public static ILogService GetLogger()
        {
            return _logger;
        }

        public static void Configure()
        {
            LogStartupMessage();

            AppDomain.CurrentDomain.UnhandledException += HandleException;

            Application.ApplicationExit += LogExitMessage;
            Application.ThreadException += HandleThreadException;
            // CatchException sends exceptions on Windows Forms UI threads to ThreadException
            // instead of ending the app; this mode can only be set before the first window is
            // created.
            Application.SetUnhandledExceptionMode(UnhandledExceptionMode.CatchException);

            // Unobserved task exceptions are only logged, at Info level, and never shown.
            TaskScheduler.UnobservedTaskException += OnUnobservedTaskException;
        }

        private static void LogExitMessage(object sender, EventArgs e)
        {
            _logger.Info("Exiting gracefully.");
        }

        public static void HandleException(object sender, UnhandledExceptionEventArgs e)
        {
            // ExceptionObject need not be an Exception; then the cast gives null and both calls do
            // nothing.
            LogException(e.ExceptionObject as Exception);
            ShowException(e.ExceptionObject as Exception);
        }

        public static void HandleThreadException(object sender, ThreadExceptionEventArgs e)
        {
            LogException(e.Exception);
            ShowException(e.Exception);
        }

        private static void LogStartupMessage()
        {
            // The bitness reads 64 or 32 from the operating system, not from the process.
            _logger.Info(
                "= Booting EvriLix.SysTray version:" +
                $" {ApplicationSettings.AssemblyVersion} " +
                "os: " + ApplicationSettings.OSVersionString + " " +
                $"{(Environment.Is64BitOperatingSystem ? 64 : 32)} bit ="
                );
        }

        private static void LogException(Exception ex)
        {
            if (ex == null)
            {
                return;
            }

            _logger?.Error("Unhandled exception", ex);
        }

        private static void ShowException(Exception e)
        {
            if (e == null)
            {
                return;
            }

            SystrayApplicationContext.ShowMessage(
                e.Message,
                Strings.Error,
                MessageEnum.Error);
        }

        private static void OnUnobservedTaskException(object sender, UnobservedTaskExceptionEventArgs e)
        {
            _logger?.Info($"An unobserved Task exception has been caught: {e.Exception}");
        }
    }
}
