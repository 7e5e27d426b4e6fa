/*
 * Shows a download job's status text, with its size and a whole-number percentage while it runs or
 * is paused. The job's progress stream is throttled on the given time provider to at most one
 * value every 500 milliseconds. Each value is stored as a percentage and Description is
 * re-announced. The subscription lasts until Dispose.
 */
using EvriLix.Resources.LanguageTranslations;
using EvriLix.Shared.Contracts.Reactive;
using EvriLix.Shared.Core.Extensions;
using R3;

namespace EvriLix.UI.ActivityList.ViewModels.Jobs;

public class DownloadJobActivityViewModel : JobActivityViewModel
{
    private readonly IDisposable _subscriptions;
    private readonly long _size;
    /// <summary>
    /// Whole-number percentage, 0 until the first progress value arrives.
    /// </summary>
    private double _downloadPercentage;

    public override string Description => this.GetDescription(this.JobStatus, this._size, this._downloadPercentage);

    public DownloadJobActivityViewModel(Shared.Data.Models.Jobs.Models.DownloadJobInfo downloadJob, TimeProvider timeProvider)
        : base(downloadJob)
    {
        this._size = downloadJob.Size;

        this._subscriptions = downloadJob.DownloadProgress
            .ThrottleLast(TimeSpan.FromMilliseconds(500), timeProvider)
            .Subscribe(x =>
            {
                // Progress arrives as a fraction, so 0.4567 is stored as 45.
                this._downloadPercentage = Math.Floor(x * 100);
                this.OnPropertyChanged(nameof(this.Description));
            });
    }

    private string GetDescription(Shared.Data.Enums.Jobs.JobStatus status, long size, double progress) => status switch
    {
        Shared.Data.Enums.Jobs.JobStatus.Failed => this.GetErrorDescription()
                                                   ?? Translations.DownloadFailedText,
        Shared.Data.Enums.Jobs.JobStatus.Paused => string.Format(Translations.DetailedPausedText, size.FormatAsBytesSizeFullRange(), Math.Floor(progress)),
        Shared.Data.Enums.Jobs.JobStatus.Finished => Translations.DownloadFinishedText,
        _ => string.Format(Translations.DownloadInProgressText, size.FormatAsBytesSizeFullRange(), Math.Floor(progress))
    };

    public override void Dispose()
    {
        base.Dispose();
        // Ends the progress subscription so no further updates reach this view model.
        this._subscriptions.Dispose();
    }
}
