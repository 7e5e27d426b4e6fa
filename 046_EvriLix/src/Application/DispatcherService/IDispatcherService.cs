using System;
using System.Threading.Tasks;

namespace EvriLix.Application.DispatcherService;

/// <summary>
/// The UI thread's dispatcher, for services that are called from other threads.
/// </summary>
public interface IDispatcherService
{
  bool CheckAccess();

  Task<T> Invoke<T>(Func<Task<T>> action);
}
