using System;
using System.Threading.Tasks;
using EvriLix.SystemBase.Utils;

namespace EvriLix.Application.DispatcherService;

/// <summary>
/// Runs work on the application's UI thread.
/// </summary>
[AppScope(Scope.Singleton, true)]
public class DispatcherService : IDispatcherService
{
  public bool CheckAccess() => System.Windows.Application.Current.Dispatcher.CheckAccess();

  public Task<T> Invoke<T>(Func<Task<T>> action) => System.Windows.Application.Current.Dispatcher.InvokeAsync(action).Task.Unwrap();
}
