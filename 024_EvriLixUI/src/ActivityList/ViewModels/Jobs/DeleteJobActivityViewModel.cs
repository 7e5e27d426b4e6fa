/*
 * Supplies a delete job's status text, picking the translated string for the current JobStatus
 * each time Description is read.
 */
using EvriLix.Resources.LanguageTranslations;
using EvriLix.Shared.Data;

namespace EvriLix.UI.ActivityList.ViewModels.Jobs;

public class DeleteJobActivityViewModel : JobActivityViewModel
{
    public override string Description => GetDescription(this.JobStatus);

    public DeleteJobActivityViewModel(DeleteJobInfo deleteJob)
        : base(deleteJob)
    {
    }

    /// <summary>
    /// Failed uses the specific error label when GetErrorDescription recognises the exception, and
    /// otherwise the generic failed text. Every unlisted status, including Created, shows the
    /// in-progress text.
    /// </summary>
    private string GetDescription(Shared.Data.Enums.Jobs.JobStatus status) => status switch
    {
        Shared.Data.Enums.Jobs.JobStatus.Failed => this.GetErrorDescription()
                                                   ?? Translations.DeletingFailedText,
        Shared.Data.Enums.Jobs.JobStatus.Paused => Translations.PausedText,
        Shared.Data.Enums.Jobs.JobStatus.Finished => Translations.DeletingFinishedText,
        _ => Translations.DeletingInProgressText
    };
}
