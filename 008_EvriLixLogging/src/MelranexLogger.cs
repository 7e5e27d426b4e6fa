using System;
using NLog;
using EvriLix.Logging.Enums;
using EvriLix.Logging.Interfaces;

namespace EvriLix.Logging;

/// <summary>
/// Writes the older parts' log lines through NLog, into the targets that LoggerConfigurer sets up;
/// the scope becomes the logger's name (EvriLix.Cloud, EvriLix.Keys...).
/// </summary>
public class MelranexLogger : IMelranexLogger
{
    public void Debug(string message, MelranexLoggerScope scope = MelranexLoggerScope.Default)
    {
        GetLogger(scope).Debug(message);
    }

    public void Info(string message, MelranexLoggerScope scope = MelranexLoggerScope.Default)
    {
        GetLogger(scope).Info(message);
    }

    public void Warning(string message, Exception ex = null, MelranexLoggerScope scope = MelranexLoggerScope.Default)
    {
        GetLogger(scope).Warn(ex, message);
    }

    public void Error(string message, Exception ex = null, MelranexLoggerScope scope = MelranexLoggerScope.Default)
    {
        GetLogger(scope).Error(ex, message);
    }

    public void Fatal(Exception exception, string message = null)
    {
        GetLogger(MelranexLoggerScope.Default).Fatal(exception, message ?? exception?.Message);
    }

    public void FlushOnExit()
    {
        LogManager.Flush();
    }

    private static Logger GetLogger(MelranexLoggerScope scope)
    {
        return LogManager.GetLogger("EvriLix." + scope);
    }
}
