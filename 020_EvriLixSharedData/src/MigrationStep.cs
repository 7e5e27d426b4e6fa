namespace EvriLix.Shared.Data;

/// <summary>
/// Values run from 0 in declaration order; reordering changes the number each step stands for.
/// </summary>
public enum MigrationStep
{
  RemoteMigration,
  LocalMigration,
  Completed,
  Error,
  LocalMigrationError,

  // The same steps under the names that other versions' callers read.
  Remote = RemoteMigration, Local = LocalMigration, RemoteError = Error, LocalError = LocalMigrationError,
  // The root MigrationService's names: a local run that left items unconverted needs a retry.
  Finished = Completed, Failed = Error, RetryNeeded = LocalMigrationError
}
