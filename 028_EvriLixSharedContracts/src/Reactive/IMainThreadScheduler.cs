/*
 * Runs delegates on the main thread, either blocking or as a Task, with or without a return value.
 */
namespace EvriLix.Shared.Contracts.Reactive;

public interface IMainThreadScheduler
{
    void Invoke(Action action);

    T Invoke<T>(Func<T> func);

    Task InvokeAsync(Action action);

    Task<T> InvokeAsync<T>(Func<T> func);
}
