using System.Threading.Tasks;

using MediatR;

using EvriLix.Shared.Contracts.Core;
using EvriLix.Shared.Contracts.JobsModule;
using EvriLix.Shared.Data;
using EvriLix.Shared.Data.Messages;

namespace EvriLix.Updater.Services.BackgroundUpdate.ToastHandlers;

internal class BackgroundUpdateSystemRebootToastHandler(IJobManager jobManager, IMediator mediator) : IWindowsToastHandler
{
    private readonly IJobManager _jobManager = jobManager;
    private readonly IMediator _mediator = mediator;

    /// <summary>
    /// Handle runs only when a toast action carries exactly this label; the match is
    /// case-sensitive.
    /// </summary>
    public bool CanHandle(string actionLabel) => actionLabel == "background_update_restart_pc";

    public async Task Handle()
    {
        // Jobs must be paused and finished before the reboot message goes out, so no job is
        // interrupted. The confirmation dialog is modal, so once Publish returns or throws no
        // reboot is under way and the jobs are resumed.
        await _jobManager.PauseAndWaitForJobsToFinish();
        try
        {
            await _mediator.Publish(new RestartTriggeredMessage());
        }
        finally
        {
            await _jobManager.Resume();
        }
    }
}
