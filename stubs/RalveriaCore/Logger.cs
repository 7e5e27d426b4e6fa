// Stand-in for the native core (ralveria): the core's logger set-up; the core is not in this repository, so
// NativeCore (Module1.cs beside this file) only keeps the sink it is given until Shutdown.
namespace ralveria
{
/// <summary>
/// The core's logging: the core writes its log through the sink it is given, from the given level up.
/// </summary>
public abstract class Logger
{
    public static Result<object> Initialize(LoggerSink sink, LoggerLevel minLevel) => NativeCore.InitializeLogger(sink, minLevel);
    public static Result<object> Shutdown() => NativeCore.ShutdownLogger();
}
}
