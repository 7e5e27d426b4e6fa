/*
 * Collects stats for one migration run and sends them to the warning service once per run, as a
 * completion or an abort report, whichever comes first after StartRun.
 */
using EvriLix.Shared.Contracts.UI;

namespace EvriLix.Shared.Services.Migration;

internal class MigrationDiagnosticsReporter
{
    private readonly IMigrationWarningService _warningService;

    private volatile int _reported;

    private MigrationStats _stats = new MigrationStats();

    public MigrationStats Stats => _stats;

    public MigrationDiagnosticsReporter(IMigrationWarningService warningService)
    {
        _warningService = warningService;
    }

    public void StartRun()
    {
        _stats = new MigrationStats();
        Interlocked.Exchange(ref _reported, 0);
    }

    public void ReportCompletion()
    {
        // Exchange returns the old flag, so only the first report after StartRun gets through;
        // later calls see 1 and do nothing.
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
