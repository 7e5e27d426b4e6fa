/*
 * Seven states numbered 0 to 6; default(MigrationState) is Unqualified.
 */
namespace ralveria;

public enum MigrationState
{
    Unqualified = 0,
    Qualified = 1,
    Migrated = 2,
    Skipped = 3,
    RetryNeeded = 4,
    VersionTooLowBeforeMigration = 5,
    VersionTooLowAfterMigration = 6,
}
