/*
 * Message-only exception with no inner exception or extra properties.
 */
namespace EvriLix.Shared.Data.Exceptions.Jobs;

public class TreeUpdateExceededSizeException(string message) : Exception(message);
