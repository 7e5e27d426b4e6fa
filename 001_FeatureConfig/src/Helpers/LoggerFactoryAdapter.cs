using NLog;
using NLog.Config;
using NLog.Targets;

namespace FeatureConfig.Helpers
{
    public static class LoggerFactoryAdapter
    {
        private const string LoggerName = "FeatureConfig";

        /// <summary>
        /// An NLog logger of its own log factory whose every event is written to a logger of the
        /// given factory, at the same level (the two level scales have the same order).
        /// </summary>
        public static ILogger CreateLogger(Microsoft.Extensions.Logging.ILoggerFactory loggerFactory)
        {
            var logger = loggerFactory.CreateLogger(LoggerName);
            var logFactory = new LogFactory();
            var configuration = new LoggingConfiguration(logFactory);
            configuration.AddRuleForAllLevels(new MethodCallTarget(LoggerName, (logEvent, _) =>
                logger.Log((Microsoft.Extensions.Logging.LogLevel)logEvent.Level.Ordinal, default, logEvent.FormattedMessage, logEvent.Exception, (message, _) => message)));
            logFactory.Configuration = configuration;
            return logFactory.GetLogger(LoggerName);
        }
    }
}
