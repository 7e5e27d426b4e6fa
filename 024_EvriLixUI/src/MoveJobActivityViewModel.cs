/*
 * Maps the job's status to the description shown for a move activity, using the finished, failed,
 * paused or in-progress translation.
 */
using EvriLix.Resources;
using EvriLix.Shared.Data;

namespace EvriLix.UI;

public class MoveJobActivityViewModel : JobActivityViewModel
{
    public MoveJobActivityViewModel(RenameJobInfo renameJob) : base(renameJob)
    {
    }

    public override string Description => GetDescription();

    /// <summary>
    /// An error description from the base class, when non-null, replaces the generic failed text.
    /// Any status other than the three named ones shows as in progress.
    /// </summary>
    private string GetDescription() => JobStatus switch
    {
        JobStatus.Succeeded => Translations.MovingFinishedText,
        JobStatus.Failed    => GetErrorDescription() ?? Translations.MovingFailedText,
        JobStatus.Paused    => Translations.PausedText,
        _                   => Translations.MovingInProgressText
    };
}
