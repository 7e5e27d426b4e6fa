/*
 * Turns a download job into an activity item whose Description combines the formatted file size
 * with a whole-number progress percentage. The subscription made in the constructor keeps that
 * percentage current until Dispose releases it.
 */
using System;
using EvriLix.Resources;
using EvriLix.Shared.Core;
using EvriLix.Shared.Data;
using R3;

namespace EvriLix.UI;

public class DownloadJobActivityViewModelV4 : JobActivityViewModel
{
    private readonly CompositeDisposable _subscriptions;
    private double _progressPercentage;

    public DownloadJobActivityViewModelV4(DownloadJobInfo downloadJob)
        : base(downloadJob)
    {
        // Progress is scaled by 100 and floored, so 0.4567 becomes 45. DistinctUntilChanged then
        // drops repeats, so 0.451 followed by 0.459 raises only one Description change.
        var progressSubscription = downloadJob.DownloadProgress
            .Select(progress => Math.Floor(progress * 100))
            .DistinctUntilChanged()
            .Subscribe(progress =>
            {
                _progressPercentage = progress;
                OnPropertyChanged(nameof(Description));
            });

        _subscriptions = new CompositeDisposable
        {
            progressSubscription,
        };

        FormattedFileSize = downloadJob.Size.FormatAsBytesSizeFullRange();
    }

    public string FormattedFileSize { get; }

    public override string Description => GetDescription();

    private string GetDescription()
    {
        // Only the Paused and default branches format the size and percentage, while Finished and
        // Failed ignore progress.
        return JobStatus switch
        {
            JobStatus.Finished => Translations.DownloadFinishedText,
            JobStatus.Failed => Translations.DownloadFailedText,
            JobStatus.Paused => string.Format(Translations.DetailedPausedText, FormattedFileSize, _progressPercentage),
            _ => string.Format(Translations.DownloadInProgressText, FormattedFileSize, _progressPercentage),
        };
    }

    public override void Dispose()
    {
        base.Dispose();
        // Disposing the subscriptions stops further progress updates and Description
        // notifications.
        _subscriptions.Dispose();
    }
}
