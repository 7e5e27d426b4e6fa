/*
 * Exception built from a message, optionally wrapping the inner exception behind the failure.
 */
namespace EvriLix.Shared.Data.Exceptions;

public class InitChainFailureException : Exception
{
    public InitChainFailureException(string message)
        : base(message) { }

    public InitChainFailureException(string message, Exception innerException)
        : base(message, innerException) { }
}
