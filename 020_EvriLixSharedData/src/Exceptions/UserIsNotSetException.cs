/*
 * Parameterless exception with no data or custom message of its own.
 */
namespace EvriLix.Shared.Data.Exceptions;

public class UserIsNotSetException : Exception;
