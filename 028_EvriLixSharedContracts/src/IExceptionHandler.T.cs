namespace EvriLix.Shared.Contracts;

/// <summary>
/// The exception handler that a component takes for itself: what it handles carries T as the
/// exception's source type.
/// </summary>
public interface IExceptionHandler<T> : IExceptionHandler
{
}
