namespace EvriLix.Shared.Contracts.Exceptions;

/// <summary>
/// The exception handler as the callers that import this namespace take it, typed by the class that
/// reports (as ILogger&lt;T&gt; is), so the reports can name their source.
/// </summary>
public interface IExceptionHandler<T> : IExceptionHandler
{
}
