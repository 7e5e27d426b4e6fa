namespace EvriLix.Shared.Data;

/// <summary>
/// Members take implicit values from 0 in declaration order, so inserting or reordering changes any
/// stored or compared number.
/// </summary>
public enum MigrationState
{
  Unqualified,
  Qualified,
  Migrated,
  Skipped,
  RetryNeeded,
  VersionTooLowBeforeMigration,
  VersionTooLowAfterMigration,

  // The same values under the names that other versions' callers use.
  NotNeeded = Unqualified, Required = Qualified, MigrationCompleted = Migrated, RootNeedsMigration = Skipped,
  InProgress = VersionTooLowBeforeMigration,
  // The root MigrationService's names: remote migration allowed, app too old to migrate, and not qualified (back to V3).
  Allowed = Qualified, AppOutdated = VersionTooLowBeforeMigration, RecoveryOnlyMode = Unqualified
}
