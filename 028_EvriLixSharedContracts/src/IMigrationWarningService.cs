/*
 * Shows a warning for an exception at a path and reports migration diagnostics, optionally with
 * statistics.
 */
using EvriLix.Shared.Contracts.UI;

namespace EvriLix.Shared.Contracts;

public interface IMigrationWarningService
{
    Task ShowWarningFor(Exception ex, string path, CancellationToken ct);

    void ReportDiagnostics(MigrationStats? stats = null);

    void ReportAbortedDiagnostics(MigrationStats stats);
}
