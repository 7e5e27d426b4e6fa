/*
 * Activity-list entry for a download job that shows the formatted size and a whole-number
 * percentage. Each value from the job's progress stream is scaled and floored, then a change
 * notice for Description is raised so bound views re-read it. Description picks a translated text
 * by job status. The subscription is held in a CompositeDisposable that Dispose releases after the
 * base cleanup.
 */
using System.Diagnostics.CodeAnalysis;
using EvriLix.Shared.Core.Extensions;
using EvriLix.Shared.Data;
using EvriLix.UI.ActivityList.ViewModels.Jobs;
using EvriLix.Resources.LanguageTranslations;

namespace EvriLix.UI.ActivityList.ViewModels.V4;

public class DownloadJobActivityViewModelV4 : JobActivityViewModel
{
    private readonly CompositeDisposable _subscriptions;
    private double _progressPercentage;

    public DownloadJobActivityViewModelV4(DownloadJobInfo downloadJob) : base(downloadJob)
    {
        var disposable = downloadJob.DownloadProgress.Subscribe(progress =>
        {
            // A value of 0.4567 becomes Math.Floor(45.67) = 45, so the text never rounds up to a
            // percentage not yet reached.
            _progressPercentage = Math.Floor(progress * 100);
            OnPropertyChanged(nameof(Description));
        });

        _subscriptions = new CompositeDisposable();
        _subscriptions.Add(disposable);

        FormattedFileSize = downloadJob.Size.FormatAsBytesSizeFullRange();
    }

    public string FormattedFileSize { get; }

    public override string Description => GetDescription();

    private string GetDescription()
    {
        // Only the paused and running texts include size and percentage; finished and failed are
        // fixed strings.
        return JobStatus switch
        {
            Shared.Data.Enums.Jobs.JobStatus.Finished => Translations.DownloadFinishedText,
            Shared.Data.Enums.Jobs.JobStatus.Fail => Translations.DownloadFailedText,
            Shared.Data.Enums.Jobs.JobStatus.Paused =>
                string.Format(Translations.DetailedPausedText, FormattedFileSize, _progressPercentage),
            _ => string.Format(Translations.DownloadInProgressText, FormattedFileSize, _progressPercentage)
        };
    }

    public override void Dispose()
    {
        base.Dispose();
        _subscriptions.Dispose();
    }
}
