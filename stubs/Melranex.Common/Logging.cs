// Stand-in for the maker's shared library Melranex.Common (not served): its small log service, which the
// tray's own log (SysTrayEventsLogging) and the native core's logger (RalveRiaLogger) stand on. It hands
// on to NLog: one file target per service, its name an NLog layout (e.g. "systray-${shortdate}.log").
using System;
using Melranex.Common.Logging.Interfaces;
using NLog;
using NLog.Config;
using NLog.Targets;

namespace Melranex.Common.Logging.Enums
{
    public enum LogLevel
    {
        Trace,
        Debug,
        Info,
        Warning,
        Error,
        Fatal
    }
}

namespace Melranex.Common.Logging.Interfaces
{
    public interface ILogService
    {
        void Fatal(Exception ex, string message = null);
        void Error(string message, Exception ex = null);
        void Warning(string message, Exception ex = null);
        void Info(string message);
        void Debug(string message);
        void Trace(string message);
    }
}

namespace Melranex.Common.Logging
{
    /// <summary>Writes the entries at or above its level to a file of its own in the given folder.</summary>
    public class LogService : ILogService
    {
        private readonly Logger _logger;

        public LogService(string directory, string fileName, Enums.LogLevel level)
        {
            var configuration = new LoggingConfiguration();
            var target = new FileTarget(fileName) { FileName = System.IO.Path.Combine(directory, fileName) };
            configuration.AddRule(NLog.LogLevel.FromOrdinal((int)level), NLog.LogLevel.Fatal, target);
            _logger = new LogFactory(configuration).GetLogger(fileName);
        }

        public void Fatal(Exception ex, string message = null) => _logger.Fatal(ex, message);

        public void Error(string message, Exception ex = null) => _logger.Error(ex, message);

        public void Warning(string message, Exception ex = null) => _logger.Warn(ex, message);

        public void Info(string message) => _logger.Info(message);

        public void Debug(string message) => _logger.Debug(message);

        public void Trace(string message) => _logger.Trace(message);
    }
}
