/*
 * Carries only a caller-supplied message, with no inner exception.
 */
namespace EvriLix.Shared.Data.Exceptions.Jobs;

public class FileEncryptionException(string message) : Exception(message);
