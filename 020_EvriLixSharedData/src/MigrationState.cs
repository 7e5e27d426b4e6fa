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
  VersionTooLowAfterMigration
}
