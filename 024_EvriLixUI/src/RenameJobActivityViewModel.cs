/*
 * Maps the job's status to the description shown for a rename activity, using the finished,
 * failed, paused or in-progress translation.
 */
using EvriLix.Resources;
using EvriLix.Shared.Data;

namespace EvriLix.UI;

public class RenameJobActivityViewModel : JobActivityViewModel
{
    public RenameJobActivityViewModel(RenameJobInfo renameJob) : base(renameJob)
    {
    }

    public override string Description => GetDescription();

    /// <summary>
    /// An error description from the base class, when non-null, replaces the generic
    /// renaming-failed text. Any other unnamed status shows as in progress.
    /// </summary>
    private string GetDescription() => JobStatus switch
    {
        JobStatus.Succeeded => Translations.RenamingFinishedText,
        JobStatus.Failed    => GetErrorDescription() ?? Translations.RenamingFailedText,
        JobStatus.Paused    => Translations.PausedText,
        _                   => Translations.RenamingInProgressText
    };
}
