/*
 * Reports any crash dumps that are still pending.
 */
namespace EvriLix.Shared.Contracts.Logging;

public interface ICrashDumpReporter
{
    void ReportPendingCrashDumps();
}
