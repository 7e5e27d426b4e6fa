/*
 * Four ways to display merged logs, from chronological to summary.
 */
namespace EvriLix.Shared.Contracts;

public enum LogMergerViewMode
{
    Chronological,
    ByFile,
    Sessions,
    Summary,
}
