/*
 * Runs actions or functions on the main thread, synchronously or via tasks.
 */
namespace EvriLix.Shared.Contracts;

public interface IMainThreadScheduler
{
    void Invoke(Action action);

    T Invoke<T>(Func<T> func);

    Task InvokeAsync(Action action);

    Task<T> InvokeAsync<T>(Func<T> func);
}
