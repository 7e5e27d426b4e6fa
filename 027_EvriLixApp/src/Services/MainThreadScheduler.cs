/*
 * Runs work on the dispatcher of the thread that created the instance, either directly or through
 * an Rx scheduler bound to that same dispatcher.
 */
using System;
using System.Reactive.Concurrency;
using System.Threading.Tasks;
using System.Windows.Threading;
using EvriLix.Shared.Events.Reactive;

namespace EvriLix.App.Services;

public class MainThreadScheduler : IMainThreadScheduler
{
  private readonly Dispatcher _dispatcher;

  private readonly DispatcherScheduler _scheduler;

  public MainThreadScheduler()
  {
    // CurrentDispatcher belongs to the constructing thread, so the instance must be created on the
    // UI thread for its calls to reach that thread.
    _dispatcher = Dispatcher.CurrentDispatcher;
    _scheduler = new DispatcherScheduler(_dispatcher);
  }

  public void Invoke(Action action)
  {
    // Calls from another thread block until the dispatcher has run the action; calls already on
    // the dispatcher thread run inline.
    if (!_dispatcher.CheckAccess())
    {
      _dispatcher.Invoke(action);
      return;
    }

    action();
  }

  public T Invoke<T>(Func<T> func)
  {
    if (!_dispatcher.CheckAccess())
      return _dispatcher.Invoke(func);

    return func();
  }

  public Task InvokeAsync(Action action)
  {
    if (!_dispatcher.CheckAccess())
      return _dispatcher.InvokeAsync(action).Task;

    // On the dispatcher thread the action runs synchronously, so its exceptions are thrown to the
    // caller rather than stored in the returned task.
    action();

    return Task.CompletedTask;
  }

  public Task<T> InvokeAsync<T>(Func<T> func)
  {
    if (!_dispatcher.CheckAccess())
      return _dispatcher.InvokeAsync(func).Task;

    return Task.FromResult(func());
  }

  /// <summary>
  /// All three Schedule overloads forward to the DispatcherScheduler, so Rx work is queued on the
  /// same dispatcher that Invoke uses.
  /// </summary>
  public IDisposable Schedule<TState>(TState state, Func<IScheduler, TState, IDisposable> action)
  {
    return _scheduler.Schedule(state, action);
  }

  public IDisposable Schedule<TState>(TState state, TimeSpan dueTime, Func<IScheduler, TState, IDisposable> action)
  {
    return _scheduler.Schedule(state, dueTime, action);
  }

  public IDisposable Schedule<TState>(TState state, DateTimeOffset dueTime, Func<IScheduler, TState, IDisposable> action)
  {
    return _scheduler.Schedule(state, dueTime, action);
  }

  public DateTimeOffset Now => _scheduler.Now;
}
