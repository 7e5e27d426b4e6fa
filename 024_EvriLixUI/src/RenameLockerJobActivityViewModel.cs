/*
 * Maps a job's status to a renaming description, accepting any JobInfo and reading the status once
 * before passing it in.
 */
using EvriLix.Resources;
using EvriLix.Shared.Data;

namespace EvriLix.UI;

public class RenameLockerJobActivityViewModel : JobActivityViewModel
{
    public RenameLockerJobActivityViewModel(JobInfo job) : base(job)
    {
    }

    public override string Description => GetDescription(JobStatus);

    /// <summary>
    /// Failures prefer the base error description. Paused uses the paused label resource rather
    /// than the paused text that the move and rename views use.
    /// </summary>
    private string GetDescription(JobStatus status) => status switch
    {
        JobStatus.Succeeded => Translations.RenamingFinishedText,
        JobStatus.Failed    => GetErrorDescription() ?? Translations.RenamingFailedText,
        JobStatus.Paused    => Translations.PausedLabel,
        _                   => Translations.RenamingInProgressText
    };
}
