/*
 * Gives a create-locker job its translated status text, chosen from the current JobStatus each
 * time Description is read.
 */
using EvriLix.Resources.LanguageTranslations;
using EvriLix.Shared.Data;

namespace EvriLix.UI.ActivityList.ViewModels.Jobs;

public class CreateLockerJobActivityViewModel : JobActivityViewModel
{
    public CreateLockerJobActivityViewModel(Shared.Data.Models.Jobs.Models.JobInfo job)
        : base(job)
    {
    }

    public override string Description => GetDescription(this.JobStatus);

    /// <summary>
    /// A failure whose exception has a specific label shows that label, and any other failure the
    /// generic failed text. Created and unlisted statuses show the in-progress text.
    /// </summary>
    private string GetDescription(Shared.Data.Enums.Jobs.JobStatus status) => status switch
    {
        Shared.Data.Enums.Jobs.JobStatus.Failed => this.GetErrorDescription()
                                                   ?? Translations.UploadFailed,
        Shared.Data.Enums.Jobs.JobStatus.Paused => Translations.PausedLabel,
        Shared.Data.Enums.Jobs.JobStatus.Finished => Translations.UploadSuccessful,
        _ => Translations.UploadInProgress
    };
}
