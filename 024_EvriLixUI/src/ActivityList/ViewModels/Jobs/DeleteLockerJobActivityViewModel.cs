/*
 * Supplies a delete-locker job's status text, picking the translated string for the current
 * JobStatus whenever Description is read.
 */
using EvriLix.Resources.LanguageTranslations;
using EvriLix.Shared.Data;

namespace EvriLix.UI.ActivityList.ViewModels.Jobs;

public class DeleteLockerJobActivityViewModel : JobActivityViewModel
{
    public DeleteLockerJobActivityViewModel(Shared.Data.Models.Jobs.Models.JobInfo job)
        : base(job)
    {
    }

    public override string Description => GetDescription(this.JobStatus);

    /// <summary>
    /// A recognised failure exception shows its own label and other failures the generic
    /// deleting-failed text. Paused uses PausedLabel, and unlisted statuses such as Created show
    /// the in-progress text.
    /// </summary>
    private string GetDescription(Shared.Data.Enums.Jobs.JobStatus status) => status switch
    {
        Shared.Data.Enums.Jobs.JobStatus.Failed => this.GetErrorDescription()
                                                   ?? Translations.DeletingFailedText,
        Shared.Data.Enums.Jobs.JobStatus.Paused => Translations.PausedLabel,
        Shared.Data.Enums.Jobs.JobStatus.Finished => Translations.DeletingFinishedText,
        _ => Translations.DeletingInProgressText
    };
}
