/*
 * Job row for deleting a locker. It uses the same deleting texts as the delete row but shows the
 * paused label when on hold, and on failure a recognized error message takes precedence over the
 * generic text.
 */
using EvriLix.Resources;
using EvriLix.Shared.Data;

namespace EvriLix.UI;

public class DeleteLockerJobActivityViewModel : JobActivityViewModel
{
    public DeleteLockerJobActivityViewModel(
        JobInfo job)
        : base(job)
    {
    }

    public override string Description => GetDescription(JobStatus);

    private string GetDescription(JobStatus status)
    {
        return status switch
        {
            JobStatus.Succeeded => Translations.DeletingFinishedText,
            JobStatus.Failed => GetErrorDescription() ?? Translations.DeletingFailedText,
            JobStatus.OnHold => Translations.PausedLabel,

            _ => Translations.DeletingInProgressText,
        };
    }
}
