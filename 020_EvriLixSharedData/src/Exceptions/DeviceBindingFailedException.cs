/*
 * Exception that carries only a caller-supplied message, with no inner cause.
 */
namespace EvriLix.Shared.Data.Exceptions;

public class DeviceBindingFailedException(string message) : Exception(message);
