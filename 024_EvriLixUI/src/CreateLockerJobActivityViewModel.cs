/*
 * Job row for creating a locker. Its description uses upload wording for success, failure and
 * progress and a paused label when on hold, and on failure a recognized error message takes
 * precedence.
 */
using EvriLix.Resources;
using EvriLix.Shared.Data;

namespace EvriLix.UI;

public class CreateLockerJobActivityViewModel : JobActivityViewModel
{
    public CreateLockerJobActivityViewModel(
        JobInfo job)
        : base(job)
    {
    }

    public override string Description => GetDescription(JobStatus);

    private string GetDescription(JobStatus status)
    {
        return status switch
        {
            JobStatus.Succeeded => Translations.UploadSuccessful,
            JobStatus.Failed => GetErrorDescription() ?? Translations.UploadFailed,
            JobStatus.OnHold => Translations.PausedLabel,

            _ => Translations.UploadInProgress,
        };
    }
}
