/*
 * Routes log messages from the IPC library into the application's logger, and hands the same level
 * value to the named-pipe logging setup.
 */
using Melranex.Communication.Ipc.Core.Logging;
using Melranex.Communication.Ipc.Core.Utils;
using EvriLix.Logging.Enums;
using EvriLix.Logging.Interfaces;

namespace EvriLix.Core.gRPC
{
    public static class GrpcLogger
    {
        public static void Setup(IMelranexLogger logger)
        {
            LogLevel logLevel = LogLevel.Info;

            IpcLogger.Setup((message, level, ex) =>
            {
                // Only Info, Warning and Error are forwarded; any other level is dropped. For
                // Info, the exception is not passed on.
                switch (level)
                {
                    case LogLevel.Info:
                        logger.Info(message, MelranexLoggerScope.NL);
                        break;
                    case LogLevel.Warning:
                        logger.Warning(message, ex, MelranexLoggerScope.NL);
                        break;
                    case LogLevel.Error:
                        logger.Error(message, ex, MelranexLoggerScope.NL);
                        break;
                }
            }, logLevel);


            NamedPipesLogging.Setup(logLevel);
        }
    }
}
