/*
 * Maps a severity to the flags that decide which sub-handlers act on an exception. For example,
 * Warning gives SendBugReport true, ShowNotification false and ShowCrashHandler false, so only
 * logging and the bug report happen.
 */
using EvriLix.Shared.Data;
using EvriLix.Shared.Data.Enums;
using EvriLix.Shared.Data.Models;

namespace EvriLix.Exceptions.Services
{
    internal static class ExceptionHandlerOptionsBuilder
    {
        /// <summary>
        /// Debug and values outside the enum send no report; Info through Critical all do.
        /// </summary>
        private static bool ShouldSendBugReport(ExceptionSeverity severity)
        {
            return severity switch
            {
                ExceptionSeverity.Debug => false,
                ExceptionSeverity.Info => true,
                ExceptionSeverity.Warning => true,
                ExceptionSeverity.Error => true,
                ExceptionSeverity.Critical => true,
                _ => false
            };
        }

        /// <summary>
        /// Only Error shows a notification; Critical goes to the crash handler instead.
        /// </summary>
        private static bool ShouldShowNotification(ExceptionSeverity severity)
        {
            return severity switch
            {
                ExceptionSeverity.Debug => false,
                ExceptionSeverity.Info => false,
                ExceptionSeverity.Warning => false,
                ExceptionSeverity.Error => true,
                ExceptionSeverity.Critical => false,
                _ => false
            };
        }

        private static bool ShouldShowCrashHandler(ExceptionSeverity severity)
        {
            return severity switch
            {
                ExceptionSeverity.Critical => true,
                _ => false
            };
        }

        public static ExceptionHandlerOptions GetOptions(string message, ExceptionSeverity severity)
        {
            // Values outside the enum get all three flags false, so only LogHandler acts on them.
            return new ExceptionHandlerOptions
            {
                DisplayMessage = message,
                SendBugReport = ShouldSendBugReport(severity),
                ShowNotification = ShouldShowNotification(severity),
                ShowCrashHandler = ShouldShowCrashHandler(severity),
                Severity = severity
            };
        }
    }
}
