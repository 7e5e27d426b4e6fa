using System;
using System.Linq;
using NLog;
using NLog.Config;
using NLog.Extensions.Logging;
using NLog.Filters;
using NLog.Targets;
using EvriLix.Logging;
using EvriLix.Shared.Data;

namespace EvriLix.Logging;

public static class LoggerConfigurer {
    public static void ConfigureLogger() {
        LogManager.Setup().SetupExtensions(ext => {
            ext.RegisterLayoutRenderer<ObfuscatedExceptionRenderer>();
            ext.RegisterLayoutRenderer<ObfuscatedMessageRenderer>();
        });

        LogManager.Configuration = GetLoggerConfiguration();
    }

    public static string GetCurrentLogsPath(TimeSpan offset = default) {
        Target? target = LogManager.Configuration?.AllTargets.FirstOrDefault(t => t.Name == "App");
        if (target is FileTarget fileTarget) {
            LogEventInfo evt = LogEventInfo.CreateNullEvent();
            if (offset != default) evt.TimeStamp += offset;
            return fileTarget.FileName.Render(evt);
        }
        return string.Empty;
    }

    private static LoggingConfiguration GetLoggerConfiguration() {
        var configuration = new LoggingConfiguration();
        var targets = new (string Condition, string FileName, string Layout, string TargetName)[]
        {
            (
                $"logger == '{AppConstants.RALVERIA_LOGGER_NAME}'",
                LoggingConstants.RALVERIA_LOGS_FULL_PATH,
                "${date:format=HH\\:mm\\:ss.ffff} ${level:uppercase=true:padding=-5} [${scopeproperty:unmanaged-thread-id}] ${message}",
                "RalveRia"
            ),
            (
                "true",
                LoggingConstants.APP_LOGS_FULL_PATH,
                "${date:format=HH\\:mm\\:ss.ffff} ${level:uppercase=true:padding=-5} ${logger:shortName=true}${when:when=length('${scopeproperty:operation-id}')>0:inner=[${scopeproperty:operation-id:padding=-8:fixedLength=true}]} -> ${obfuscated-message} ${obfuscated-exception}",
                "App"
            )
        };

        foreach ((string condition, string fileName, string layout, string targetName) in targets) {
            var atomicTarget = new AtomicFileTarget {
                KeepFileOpen = true,
                FileName = fileName,
                Name = targetName,
                Layout = layout,
                AutoFlush = true,
                MaxArchiveFiles = 14,
                ConcurrentWrites = true
            };
            var loggingRule = new LoggingRule("*", GetMinLogLevel(), atomicTarget);
            var filter = new ConditionBasedFilter {
                Condition = condition,
                Action = FilterResult.LogFinal,
            };

            loggingRule.Filters.Add(filter);
            configuration.LoggingRules.Add(loggingRule);
        }

        return configuration;
    }

    private static LogLevel GetMinLogLevel() {
#if DEBUG
        return LogLevel.Trace;
#else
        return LogLevel.Info;
#endif
    }
}
