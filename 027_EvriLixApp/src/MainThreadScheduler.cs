/*
 * Runs delegates on the dispatcher captured at construction: inline when already on that thread,
 * otherwise marshalled through the dispatcher.
 */
using System.Windows.Threading;
using EvriLix.Shared.Contracts;

namespace EvriLix.App;

public class MainThreadScheduler : IMainThreadScheduler
{
    private readonly Dispatcher _dispatcher;

    public MainThreadScheduler()
    {
        // Binds to the constructing thread's dispatcher, so the instance must be created on the UI
        // thread.
        _dispatcher = Dispatcher.CurrentDispatcher;
    }

    public void Invoke(Action action)
    {
        if (!_dispatcher.CheckAccess())
        {
            _dispatcher.Invoke(action);
        }
        else
        {
            action();
        }
    }

    public T Invoke<T>(Func<T> func)
    {
        return !_dispatcher.CheckAccess() ? _dispatcher.Invoke(func) : func();
    }

    public Task InvokeAsync(Action action)
    {
        if (!_dispatcher.CheckAccess())
        {
            return _dispatcher.InvokeAsync(action).Task;
        }

        // On the dispatcher thread the action runs synchronously, and an exception is thrown
        // directly rather than stored in the returned task.
        action();
        return Task.CompletedTask;
    }

    public Task<T> InvokeAsync<T>(Func<T> func)
    {
        return !_dispatcher.CheckAccess()
            ? _dispatcher.InvokeAsync(func).Task
            : Task.FromResult(func());
    }
}
