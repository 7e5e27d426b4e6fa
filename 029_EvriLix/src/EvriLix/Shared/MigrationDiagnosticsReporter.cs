using EvriLix.Shared.Contracts;
using EvriLix.Shared.Contracts.UI;
using IMigrationWarningService = EvriLix.Shared.Contracts.IMigrationWarningService;

namespace EvriLix.Shared;

/// <summary>
/// Owns per-run migration diagnostics and emits one aggregated telemetry
/// summary at the end of the run.
/// </summary>
internal class MigrationDiagnosticsReporter
{
    private readonly IMigrationWarningService _warningService;
    private MigrationStats _stats = new();
    /// <summary>
    /// 0 until this run's summary has been sent, then 1; Interlocked.Exchange makes the check and
    /// set atomic.
    /// </summary>
    private volatile int _reported;

    public MigrationDiagnosticsReporter(IMigrationWarningService warningService)
    {
        _warningService = warningService;
    }

    public MigrationStats Stats => _stats;

    /// <summary>
    /// Call once at the very top of a run, BEFORE the early-return checks for
    /// LegacyMode / VersionTooLowAfterMigration / up-to-date.
    /// </summary>
    public void StartRun()
    {
        // A new stats object is assigned, not cleared, so stats from an earlier run never leak
        // into this one.
        _stats = new MigrationStats();
        Interlocked.Exchange(ref _reported, 0);
    }

    public void ReportCompletion()
    {
        if (Interlocked.Exchange(ref _reported, 1) == 0)
        {
            _warningService.ReportDiagnostics(_stats);
        }
    }

    public void ReportAbort()
    {
        if (Interlocked.Exchange(ref _reported, 1) == 0)
        {
            _warningService.ReportAbortedDiagnostics(_stats);
        }
    }
}
