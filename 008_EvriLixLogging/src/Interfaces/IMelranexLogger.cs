using System;
using EvriLix.Logging.Enums;

namespace EvriLix.Logging.Interfaces
{
    /// <summary>
    /// The logger that the older parts take by injection or from MelranexLoggerInitializer.GetInstance().
    /// </summary>
    public interface IMelranexLogger
    {
        void Debug(string message, MelranexLoggerScope scope = MelranexLoggerScope.Default);

        void Info(string message, MelranexLoggerScope scope = MelranexLoggerScope.Default);

        void Warning(string message, Exception ex = null, MelranexLoggerScope scope = MelranexLoggerScope.Default);

        void Error(string message, Exception ex = null, MelranexLoggerScope scope = MelranexLoggerScope.Default);

        void Fatal(Exception exception, string message = null);

        void FlushOnExit();
    }

    public static class MelranexLoggerExtensions
    {
        /// <summary>
        /// Error with the exception named <c>exception:</c>, as some callers name it.
        /// </summary>
        public static void Error(this IMelranexLogger logger, string message, Exception exception, MelranexLoggerScope scope)
        {
            logger.Error(message, ex: exception, scope: scope);
        }
    }
}
