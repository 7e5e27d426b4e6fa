/*
 * Merges logs according to LogMergerOptions; the enums here choose the view layout, a level from
 * Trace to Error and the categories to include.
 */
namespace EvriLix.Shared.Contracts.Logging;

public enum LogMergerViewMode
{
    Chronological,
    ByFile,
    Sessions,
    Summary,
}

public enum LogMergerLevel
{
    Trace,
    Debug,
    Info,
    Warn,
    Error,
}

/// <summary>
/// Each category is one bit, so categories combine with |; for example, Callback | OwnOp is 1 | 8 =
/// 9, and All sets all seven bits.
/// </summary>
[Flags]
public enum LogMergerCategories
{
    None = 0,
    Callback = 1 << 0,
    Journal = 1 << 1,
    RalveRia = 1 << 2,
    OwnOp = 1 << 3,
    Session = 1 << 4,
    AppLog = 1 << 5,
    RalveRiaLog = 1 << 6,
    All = Callback | Journal | RalveRia | OwnOp | Session | AppLog | RalveRiaLog,
}

public interface ILogMerger
{
    MergeResult Merge(LogMergerOptions options);
}
