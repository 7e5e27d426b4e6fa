/*
 * Handles the toast action that restarts the app after a background update, passing
 * PostForcedUpdate as the restart argument.
 */
using System.Threading.Tasks;

using EvriLix.Shared.Contracts;
using EvriLix.Shared.Contracts.Core;
using EvriLix.Shared.Contracts.JobsModule;

namespace EvriLix.Updater.Services.BackgroundUpdate.ToastHandlers;

internal class BackgroundUpdateRestartAppToastHandler(IJobManager jobManager, IAppRestarter appRestarter) : IWindowsToastHandler
{
    private readonly IJobManager _jobManager = jobManager;
    private readonly IAppRestarter _appRestarter = appRestarter;

    public bool CanHandle(string actionLabel) => actionLabel == "background_update_restart_app";

    public async Task Handle()
    {
        // The restart is requested only after jobs finish, so no running job is cut off; jobs are
        // not resumed here.
        await _jobManager.PauseAndWaitForJobsToFinish();
        _appRestarter.RequestRestart(["PostForcedUpdate"]);
    }
}
