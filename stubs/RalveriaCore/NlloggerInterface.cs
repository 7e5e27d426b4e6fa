// Stand-in for the bridge's native core logger (ralveria_bridge.NlloggerInterface, compiled from the C++/CLI bridge,
// which is not in this repository): the core writes its own log file, whose path the C# side hands in. Here the
// entries go to that file through NLog; before Initialize they are dropped, as the core has no log yet.
using NLog;
using NLog.Config;
using NLog.Targets;

namespace ralveria_bridge
{
    public static class NlloggerInterface
    {
        private static Logger _logger;

        public static void Initialize(string logFile, bool createArchiveFiles)
        {
            var configuration = new LoggingConfiguration();
            // No archive files are made either way: the log stays one file.
            var target = new FileTarget("ralveria") { FileName = logFile };
            configuration.AddRuleForAllLevels(target);
            _logger = new LogFactory(configuration).GetLogger("ralveria");
        }

        public static void Critical(string message) => _logger?.Fatal(message);

        public static void Error(string message) => _logger?.Error(message);

        public static void Warning(string message) => _logger?.Warn(message);

        public static void Info(string message) => _logger?.Info(message);

        public static void Debug(string message) => _logger?.Debug(message);

        public static void Trace(string message) => _logger?.Trace(message);
    }
}
