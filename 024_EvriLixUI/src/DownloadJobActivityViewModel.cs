/*
 * Job row for a download that shows the size and percentage while running or paused. Progress
 * updates are throttled to 500 ms, stored as a floored whole percent and announced as a
 * Description change. The subscription lasts until Dispose.
 */
using System;
using EvriLix.Resources;
using EvriLix.Shared.Core;
using EvriLix.Shared.Data;
using R3;

namespace EvriLix.UI;

public class DownloadJobActivityViewModel : JobActivityViewModel
{
    private readonly IDisposable _subscriptions;
    private readonly long _size;
    private double _downloadPercentage;

    public override string Description => GetDescription(JobStatus, _size, _downloadPercentage);

    public DownloadJobActivityViewModel(
        DownloadJobInfo downloadJob,
        TimeProvider timeProvider)
        : base(downloadJob)
    {
        _size = downloadJob.Size;

        _subscriptions = downloadJob.DownloadProgress
            .ThrottleLast(TimeSpan.FromMilliseconds(500), timeProvider)
            .Subscribe(x =>
            {
                // Progress is scaled as a fraction, so 0.4567 becomes 45, and the text never shows
                // a percent that has not yet been reached.
                _downloadPercentage = Math.Floor(x * 100d);
                OnPropertyChanged(nameof(Description));
            });
    }

    private string GetDescription(JobStatus status, long size, double progress)
    {
        return status switch
        {
            JobStatus.Succeeded => Translations.DownloadFinishedText,
            JobStatus.Failed => GetErrorDescription() ?? Translations.DownloadFailedText,
            JobStatus.OnHold => string.Format(Translations.DetailedPausedText, size.FormatAsBytesSizeFullRange(), Math.Floor(progress)),

            _ => string.Format(Translations.DownloadInProgressText, size.FormatAsBytesSizeFullRange(), Math.Floor(progress)),
        };
    }

    public override void Dispose()
    {
        // Base disposal runs first, then the progress subscription is released, so a discarded row
        // raises no further Description notifications.
        base.Dispose();

        _subscriptions.Dispose();
    }
}
