/*
 * Shows a warning for an exception at a path and reports migration diagnostics. MigrationStats is
 * optional for a normal report but required for an aborted one.
 */
namespace EvriLix.Shared.Contracts.UI;

public interface IMigrationWarningService
{
    Task ShowWarningFor(Exception ex, string path, CancellationToken ct);

    void ReportDiagnostics(MigrationStats? stats = null);

    void ReportAbortedDiagnostics(MigrationStats stats);
}
