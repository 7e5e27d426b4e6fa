using EvriLix.Resources.LanguageTranslations;
using EvriLix.Shared.Data;

namespace EvriLix.UI.ActivityList.ViewModels.Jobs;

/// <summary>
/// Activity row for a rename job whose IsMove flag is set; the factory sends such jobs here.
/// </summary>
public class MoveJobActivityViewModel : JobActivityViewModel
{
    public override string Description => this.GetDescription();

    public MoveJobActivityViewModel(RenameJobInfo renameJob)
        : base(renameJob)
    {
    }

    private string GetDescription() => this.JobStatus switch
    {
        Shared.Data.Enums.Jobs.JobStatus.Failed => this.GetErrorDescription()
                                                   ?? Translations.MovingFailedText,
        Shared.Data.Enums.Jobs.JobStatus.Paused => Translations.PausedText,
        Shared.Data.Enums.Jobs.JobStatus.Finished => Translations.MovingFinishedText,
        _ => Translations.MovingInProgressText
    };
}
