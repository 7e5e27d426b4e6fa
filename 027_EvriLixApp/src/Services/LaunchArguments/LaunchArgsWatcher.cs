/*
 * Reacts to each set of launch arguments pushed by LaunchArgs: the main window is brought up, and
 * a single non-empty argument is passed to the deep link handler. StartWatching subscribes to the
 * arguments and Dispose ends that subscription.
 */
using System;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading.Tasks;
using EvriLix.App.Contracts;
using EvriLix.App.Models;
using EvriLix.Logging;
using EvriLix.Shared.Contracts.Authentication;
using EvriLix.Shared.Contracts.UI;
using EvriLix.Shared.Core.Extensions.Exceptions;
using EvriLix.Shared.Data;
using EvriLix.Shared;
using EvriLix.Shared.Contracts.Exceptions;

namespace EvriLix.App.Services.LaunchArguments;

internal sealed class LaunchArgsWatcher : ILaunchArgsWatcher, IDisposable
{
  private readonly IExceptionHandler<LaunchArgsWatcher> _exceptionHandler;
  private readonly IMainWindowService _windowService;
  private readonly IDeepLinkHandler _deepLinkHandler;

  private readonly IObservable<string[]> _argsObservable;

  private IDisposable? _subscription;

  public LaunchArgsWatcher(
    LaunchArgs args,
    IExceptionHandler<LaunchArgsWatcher> exceptionHandler,
    IMainWindowService windowService,
    IDeepLinkHandler deepLinkHandler)
  {
    _exceptionHandler = exceptionHandler;
    _windowService = windowService;
    _deepLinkHandler = deepLinkHandler;
    _argsObservable = args.ArgsObservable;
  }

  public void StartWatching()
  {
    // FromAsync defers each ProcessArgs call until Concat subscribes to it, and Concat waits for
    // one call to finish before starting the next. Argument sets are therefore handled one at a
    // time, in arrival order.
    _subscription = _argsObservable
        .Select(a => Observable.FromAsync(() => ProcessArgs(a)))
        .Concat()
        .SubscribeHandled(_exceptionHandler);
  }

  private async Task ProcessArgs(string[] args)
  {
    _windowService.ShowWindow();

    // Example: ["x"] goes to the deep link handler, while an empty array, two arguments, or [""]
    // only show the window.
    if (args.Length != 1 || args[0] == string.Empty)
      return;

    await _deepLinkHandler.ProcessDeepLink(args[0]);
  }

  public void Dispose()
  {
    _subscription?.Dispose();
  }
}
