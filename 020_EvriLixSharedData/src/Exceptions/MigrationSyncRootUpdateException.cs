/*
 * The constructor always requires both a message and an inner exception.
 */
namespace EvriLix.Shared.Data.Exceptions;

public class MigrationSyncRootUpdateException(string message, Exception innerException)
    : Exception(message, innerException);
