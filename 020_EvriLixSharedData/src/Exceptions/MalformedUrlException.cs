/*
 * Exception that carries only the message text it is given.
 */
namespace EvriLix.Shared.Data.Exceptions;

public class MalformedUrlException(string message) : Exception(message);
