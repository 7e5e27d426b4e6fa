/*
 * Activity-list entry for a delete job. Description maps the job status to a translated text:
 * finished, failed and paused each get their own string, and any other status reads as deletion in
 * progress.
 */
using EvriLix.Shared.Data;
using EvriLix.UI.ActivityList.ViewModels.Jobs;
using EvriLix.Resources.LanguageTranslations;

namespace EvriLix.UI.ActivityList.ViewModels.V4;

public class DeleteJobActivityViewModelV4 : JobActivityViewModel
{
    public DeleteJobActivityViewModelV4(DeleteJobInfo deleteJob) : base(deleteJob)
    {
    }

    public override string Description => GetDescription(JobStatus);

    private static string GetDescription(Shared.Data.Enums.Jobs.JobStatus status)
    {
        return status switch
        {
            Shared.Data.Enums.Jobs.JobStatus.Finished => Translations.DeletingFinishedText,
            Shared.Data.Enums.Jobs.JobStatus.Fail => Translations.DeletingFailedText,
            Shared.Data.Enums.Jobs.JobStatus.Paused => Translations.PausedText,
            _ => Translations.DeletingInProgressText
        };
    }
}
