using EvriLix.Shared.Contracts.Core;
using EvriLix.Shared.Contracts.Updater;
using EvriLix.Shared.Contracts.JobsModule;
using System.Threading.Tasks;

namespace EvriLix.Updater.Services.BackgroundUpdate.ToastHandlers;

/// <summary>
/// Handles the app shutdown toast action for background updates.
/// </summary>
internal class BackgroundUpdateAppShutdownToastHandler : IWindowsToastHandler
{
    private readonly IInteractiveUpdateLauncher _interactiveUpdateLauncher;
    private readonly IJobManager _jobManager;

    public BackgroundUpdateAppShutdownToastHandler(IInteractiveUpdateLauncher interactiveUpdateLauncher, IJobManager jobManager)
    {
        _interactiveUpdateLauncher = interactiveUpdateLauncher;
        _jobManager = jobManager;
    }

    public bool CanHandle(string actionLabel)
    {
        return actionLabel == "background_update_app_shutdown";
    }

    public async Task Handle()
    {
        // Running jobs must finish before the installer starts, since the installer shuts the app
        // down. If the launch throws, or the installer is declined or cancelled, the app keeps
        // running, so its jobs are resumed.
        await _jobManager.PauseAndWaitForJobsToFinish();
        try
        {
            _interactiveUpdateLauncher.LaunchInstaller();
        }
        finally
        {
            await _jobManager.Resume();
        }
    }
}
