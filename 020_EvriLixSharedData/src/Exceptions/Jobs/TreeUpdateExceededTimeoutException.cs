/*
 * Always takes both a message and the inner exception supplied by the caller.
 */
namespace EvriLix.Shared.Data.Exceptions.Jobs;

public class TreeUpdateExceededTimeoutException(string message, Exception exception)
    : Exception(message, exception);
