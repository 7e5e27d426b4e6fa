/*
 * Parameterless exception with no data, so the base default message applies.
 */
namespace EvriLix.Shared.Data.Exceptions;

public class SyncRootLockedForMigrationException : Exception;
