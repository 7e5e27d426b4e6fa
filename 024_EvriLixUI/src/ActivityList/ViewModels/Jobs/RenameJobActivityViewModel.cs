using EvriLix.Resources.LanguageTranslations;
using EvriLix.Shared.Data;

namespace EvriLix.UI.ActivityList.ViewModels.Jobs;

/// <summary>
/// Activity row for a plain rename job, where IsMove is false.
/// </summary>
public class RenameJobActivityViewModel : JobActivityViewModel
{
    public override string Description => GetDescription();

    public RenameJobActivityViewModel(RenameJobInfo renameJob)
        : base(renameJob)
    {
    }

    private string GetDescription() => this.JobStatus switch
    {
        Shared.Data.Enums.Jobs.JobStatus.Failed => this.GetErrorDescription()
                                                   ?? Translations.RenamingFailedText,
        Shared.Data.Enums.Jobs.JobStatus.Paused => Translations.PausedText,
        Shared.Data.Enums.Jobs.JobStatus.Finished => Translations.RenamingFinishedText,
        _ => Translations.RenamingInProgressText
    };
}
