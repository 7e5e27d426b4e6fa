/*
 * Brings up the main window when a toast's action is "open", which is the body action on every
 * update and crash toast.
 */
using EvriLix.Shared.Contracts.Core;

namespace EvriLix.Core.Services.Toasts.ToastHandlers;
using System.Threading.Tasks;
using EvriLix.Shared.Contracts.UI;

internal class OpenAppToastHandler(IMainWindowService mainWindowService) : IWindowsToastHandler
{
    public bool CanHandle(string actionLabel)
    {
        return actionLabel is "open";
    }

    public Task Handle()
    {
        mainWindowService.ShowWindow();
        return Task.CompletedTask;
    }
}
