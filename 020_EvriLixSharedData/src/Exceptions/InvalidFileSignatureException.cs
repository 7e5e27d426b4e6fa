/*
 * Message-only exception; it records nothing beyond the text it is given.
 */
namespace EvriLix.Shared.Data.Exceptions;

public class InvalidFileSignatureException(string message) : Exception(message);
