/*
 * Four levels numbered 0 to 3 in Debug, Info, Warning, Error order.
 */
namespace ralveria;

public enum LoggerLevel
{
    Debug = 0,
    Info = 1,
    Warning = 2,
    Error = 3,
}
