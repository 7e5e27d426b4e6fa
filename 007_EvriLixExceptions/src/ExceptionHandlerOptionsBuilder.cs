/*
 * Maps a severity to the flags that decide which sub-handlers act. Bug reports are sent for every
 * named severity except Debug, notifications are shown only for Error, and the crash handler runs
 * only for Critical. Unknown severity values get all flags false.
 */
using EvriLix.Shared.Data;

namespace EvriLix.Exceptions;

internal static class ExceptionHandlerOptionsBuilder
{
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

    private static bool ShouldShowNotification(ExceptionSeverity severity)
    {
        return severity switch
        {
            ExceptionSeverity.Error => true,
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

    /// <summary>
    /// For example, Warning gives SendBugReport true, ShowNotification false and ShowCrashHandler
    /// false. The message and writeToLog are copied unchanged.
    /// </summary>
    public static ExceptionHandlerOptions GetOptions(string message, ExceptionSeverity severity, bool writeToLog = true)
    {
        return new ExceptionHandlerOptions
        {
            DisplayMessage = message,
            SendBugReport = ShouldSendBugReport(severity),
            ShowNotification = ShouldShowNotification(severity),
            ShowCrashHandler = ShouldShowCrashHandler(severity),
            Severity = severity,
            WriteToLog = writeToLog,
        };
    }
}
