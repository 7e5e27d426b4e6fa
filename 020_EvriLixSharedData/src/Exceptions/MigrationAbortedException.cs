/*
 * Message-only exception; it records nothing else about the migration.
 */
namespace EvriLix.Shared.Data.Exceptions;

public class MigrationAbortedException(string message) : Exception(message);
