/*
 * Runs a migration while streaming progress values and step changes, then completes it and
 * restarts.
 */
using EvriLix.Shared.Data;

namespace EvriLix.Shared.Contracts;

public interface IMigrationService
{
    R3.Observable<double> Progress { get; }
    R3.Observable<MigrationStep> Step { get; }
    Task StartMigration(CancellationToken cancellationToken);
    Task CompleteMigrationAndRestart(CancellationToken cancellationToken);
}
