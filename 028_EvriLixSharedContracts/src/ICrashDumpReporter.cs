/*
 * Reports pending crash dumps through one call with no arguments.
 */
namespace EvriLix.Shared.Contracts;

public interface ICrashDumpReporter
{
    void ReportPendingCrashDumps();
}
