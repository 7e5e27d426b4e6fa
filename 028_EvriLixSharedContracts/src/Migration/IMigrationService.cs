/*
 * Runs a migration and publishes its progress as a double and its current MigrationStep through R3
 * observables. A separate call completes the migration and restarts.
 */
using EvriLix.Shared.Data;
using EvriLix.Shared.Data.Enums;
using R3;

namespace EvriLix.Shared.Contracts.Migration;

public interface IMigrationService
{
    Observable<double> Progress { get; }

    Observable<MigrationStep> Step { get; }

    Task StartMigration(CancellationToken cancellationToken);

    Task CompleteMigrationAndRestart(CancellationToken cancellationToken);
}
