using System;

namespace Melranex.Communication.Ipc.Core.Logging
{
    public enum LogLevel
    {
        Debug,
        Info,
        Warning,
        Error,
    }

    /// <summary>
    /// The IPC library's log: the host hands in a sink and a minimum level with Setup; until then
    /// nothing is written.
    /// </summary>
    public static class IpcLogger
    {
        private static Action<string, LogLevel, Exception> _sink;
        private static LogLevel _minimumLevel = LogLevel.Info;

        public static void Setup(Action<string, LogLevel, Exception> sink, LogLevel minimumLevel)
        {
            _sink = sink;
            _minimumLevel = minimumLevel;
        }

        public static bool ShouldLog(LogLevel level)
        {
            return _sink != null && level >= _minimumLevel;
        }

        public static IpcLogWriter IpcLog { get; } = new IpcLogWriter("IPC");

        public static IpcLogWriter GetLogger(object owner)
        {
            return new IpcLogWriter(owner.GetType().Name);
        }

        internal static void Write(string message, LogLevel level, Exception ex)
        {
            if (ShouldLog(level))
            {
                _sink(message, level, ex);
            }
        }
    }

    public class IpcLogWriter
    {
        private readonly string _source;

        public IpcLogWriter(string source)
        {
            _source = source;
        }

        public void Debug(string message) => IpcLogger.Write($"[{_source}] {message}", LogLevel.Debug, null);

        public void Warning(string message, Exception ex = null) => IpcLogger.Write($"[{_source}] {message}", LogLevel.Warning, ex);

        public void Error(string message, Exception ex = null) => IpcLogger.Write($"[{_source}] {message}", LogLevel.Error, ex);
    }

    /// <summary>
    /// Minimum level of the named-pipe transport's own messages, which go through <see cref="IpcLogger"/>.
    /// </summary>
    public static class NamedPipesLogging
    {
        public static LogLevel Level { get; private set; } = LogLevel.Info;

        public static void Setup(LogLevel level)
        {
            Level = level;
        }
    }
}
