/*
 * Job row for a delete job, built from DeleteJobInfo. The status selects a deleting text, the
 * paused text is used when on hold, and on failure a recognized error message takes precedence
 * over the generic one.
 */
using EvriLix.Resources;
using EvriLix.Shared.Data;

namespace EvriLix.UI;

public class DeleteJobActivityViewModel : JobActivityViewModel
{
    public override string Description => GetDescription(JobStatus);

    public DeleteJobActivityViewModel(
        DeleteJobInfo deleteJob)
        : base(deleteJob)
    {
    }

    private string GetDescription(JobStatus status)
    {
        return status switch
        {
            JobStatus.Succeeded => Translations.DeletingFinishedText,
            JobStatus.Failed => GetErrorDescription() ?? Translations.DeletingFailedText,
            JobStatus.OnHold => Translations.PausedText,

            _ => Translations.DeletingInProgressText,
        };
    }
}
