/*
 * Message-only exception with no inner exception and no extra properties.
 */
namespace EvriLix.Shared.Data.Exceptions;

public class InvalidFileHandleException(string message) : Exception(message);
