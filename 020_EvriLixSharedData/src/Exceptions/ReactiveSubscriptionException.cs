/*
 * Always wraps an inner exception under a fixed message, so the details live in InnerException.
 */
namespace EvriLix.Shared.Data.Exceptions;

public class ReactiveSubscriptionException : Exception
{
    public ReactiveSubscriptionException(
        Exception innerException)
        : base("Subscription exception", innerException) { }
}
