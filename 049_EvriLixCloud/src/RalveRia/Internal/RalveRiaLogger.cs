/*
 * Sends each log level to the matching call of the native library's logger, with Fatal mapped to
 * Critical. Error and Warning append the exception text after the message when an exception is
 * given.
 */
using System;
using ralveria_bridge;
using Melranex.Common.Logging.Interfaces;

namespace EvriLix.Cloud.RalveRia.Internal
{
    internal class RalveRiaLogger : ILogService
    {
        /// <summary>
        /// With no message, only the exception's string form is logged, which includes its type,
        /// message and stack trace.
        /// </summary>
        public void Fatal(Exception ex, string message = null)
        {
            // Log critical error to RalveRia logger
            NlloggerInterface.Critical(message != null ? $"{message}\n Exception: {ex}" : $"{ex}");
        }

        public void Error(string message, Exception ex = null)
        {
            // Error("x", ex) logs "x", a line break, " Exception: " and then ex.ToString();
            // without an exception only the message is logged.
            NlloggerInterface.Error(ex != null ? $"{message}\n Exception: {ex}" : $"{message}");
        }

        public void Warning(string message, Exception ex = null)
        {
            NlloggerInterface.Warning(ex != null ? $"{message}\n Exception: {ex}" : $"{message}");
        }

        public void Info(string message)
        {
            NlloggerInterface.Info(message);
        }

        public void Debug(string message)
        {
            NlloggerInterface.Debug(message);
        }

        public void Trace(string message)
        {
            NlloggerInterface.Trace(message);
        }
    }
}
