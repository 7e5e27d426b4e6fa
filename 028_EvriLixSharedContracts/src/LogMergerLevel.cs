/*
 * Severity levels ordered from Trace (0) to Error (4).
 */
namespace EvriLix.Shared.Contracts;

public enum LogMergerLevel
{
    Trace,
    Debug,
    Info,
    Warn,
    Error,
}
