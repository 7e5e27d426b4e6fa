/*
 * Handles the toast action labelled force_update_app_shutdown by launching the interactive
 * installer. The launch call is synchronous and the returned task is already complete, so a caller
 * awaiting Handle resumes as soon as the launch call returns.
 */
namespace EvriLix.Updater.Services.ForcedUpdate.ToastHandlers;

using EvriLix.Shared.Contracts.Core;
using EvriLix.Shared.Contracts.Updater;
using EvriLix.Shared.Contracts.JobsModule;
using System.Threading.Tasks;

internal class ForcedUpdateAppShutdownToastHandler : IWindowsToastHandler
{
    private readonly IInteractiveUpdateLauncher _interactiveUpdateLauncher;
    private readonly IJobManager _jobManager;

    public ForcedUpdateAppShutdownToastHandler(IInteractiveUpdateLauncher interactiveUpdateLauncher, IJobManager jobManager)
    {
        _interactiveUpdateLauncher = interactiveUpdateLauncher;
        _jobManager = jobManager;
    }

    public bool CanHandle(string actionLabel)
    {
        return actionLabel == "force_update_app_shutdown";
    }

    public Task Handle()
    {
        _interactiveUpdateLauncher.LaunchInstaller();

        return Task.CompletedTask;
    }
}
