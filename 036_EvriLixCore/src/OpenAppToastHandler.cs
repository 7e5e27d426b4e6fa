/*
 * Handles toast activations whose action is "open" by showing the main window. It ignores the
 * arguments and completes synchronously.
 */
using EvriLix.Shared.Contracts;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace EvriLix.Core;

internal class OpenAppToastHandler : IWindowsToastHandler
{
    private readonly IMainWindowService _mainWindowService;

    public OpenAppToastHandler(IMainWindowService mainWindowService)
    {
        _mainWindowService = mainWindowService;
    }

    public bool CanHandle(string actionLabel)
    {
        // Matches the action value that composers put into a toast's activation arguments.
        return actionLabel == "open";
    }

    public Task Handle(IReadOnlyDictionary<string, string> args)
    {
        _mainWindowService.ShowWindow();
        return Task.CompletedTask;
    }
}
