namespace EvriLix.Shared.Contracts;

/// <summary>
/// The exception handler as its callers take it, typed by the class that reports (as ILogger&lt;T&gt;
/// is), so the reports can name their source.
/// </summary>
public interface IExceptionHandler<out T> : IExceptionHandler
{
}
