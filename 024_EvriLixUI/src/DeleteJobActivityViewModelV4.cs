/*
 * Gives a delete job's activity item a status text that is picked from its JobStatus each time
 * Description is read.
 */
using EvriLix.Resources;
using EvriLix.Shared.Data;

namespace EvriLix.UI;

public class DeleteJobActivityViewModelV4 : JobActivityViewModel
{
    public override string Description => GetDescription(JobStatus);

    public DeleteJobActivityViewModelV4(DeleteJobInfo deleteJob)
        : base(deleteJob)
    {
    }

    static private string GetDescription(JobStatus status)
    {
        // Finished, Failed and Paused each get their own text, and every other status falls
        // through to the in-progress text.
        return status switch
        {
            JobStatus.Finished => Translations.DeletingFinishedText,
            JobStatus.Failed => Translations.DeletingFailedText,
            JobStatus.Paused => Translations.PausedText,
            _ => Translations.DeletingInProgressText,
        };
    }
}
