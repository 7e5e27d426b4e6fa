using EvriLix.Resources.LanguageTranslations;
using EvriLix.Shared.Data;

namespace EvriLix.UI.ActivityList.ViewModels.Jobs;

/// <summary>
/// Activity row for a locker rename job; like the locker delete row, it shows PausedLabel when
/// paused.
/// </summary>
public class RenameLockerJobActivityViewModel : JobActivityViewModel
{
    public RenameLockerJobActivityViewModel(Shared.Data.Models.Jobs.Models.JobInfo job)
        : base(job)
    {
    }

    public override string Description => GetDescription(this.JobStatus);

    private string GetDescription(Shared.Data.Enums.Jobs.JobStatus status) => status switch
    {
        Shared.Data.Enums.Jobs.JobStatus.Failed => this.GetErrorDescription()
                                                   ?? Translations.RenamingFailedText,
        Shared.Data.Enums.Jobs.JobStatus.Paused => Translations.PausedLabel,
        Shared.Data.Enums.Jobs.JobStatus.Finished => Translations.RenamingFinishedText,
        _ => Translations.RenamingInProgressText
    };
}
