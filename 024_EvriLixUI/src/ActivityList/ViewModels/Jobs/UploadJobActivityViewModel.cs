/*
 * Status text and upgrade action for an upload job. The constructor subscribes to the job's
 * progress stream, throttled to one value per 100 milliseconds, and to its status stream with
 * repeats dropped. Both streams deliver on the time provider, store their value and re-announce
 * Description. Files show their formatted size in every state and a percentage while running or
 * paused. Folders show plain text, or a percentage when paused.
 */
using System.Diagnostics;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using EvriLix.Resources.LanguageTranslations;
using EvriLix.Shared.Contracts.Reactive;
using EvriLix.Shared.Core.Extensions;
using EvriLix.Shared.Data;
using R3;

namespace EvriLix.UI.ActivityList.ViewModels.Jobs;

public partial class UploadJobActivityViewModel : JobActivityViewModel
{
    private readonly CompositeDisposable _subscriptions;
    private double _uploadPercentage;
    /// <summary>
    /// Only consulted while the job is Created, to switch a file to the finalizing text.
    /// </summary>
    private UploadJobStatus _uploadStatus;

    /// <summary>
    /// Generates CanStorageBeUpgraded. The constructor always overwrites the default of true.
    /// </summary>
    [ObservableProperty]
    private bool _canStorageBeUpgraded = true;

    public UploadJobActivityViewModel(
        UploadJobInfo uploadJob,
        TimeProvider timeProvider,
        bool canStorageBeUpgraded)
        : base(uploadJob)
    {
        this.CanStorageBeUpgraded = canStorageBeUpgraded;
        this.FormattedFileSize = uploadJob.Size.FormatAsBytesSizeFullRange();
        this.IsFile = uploadJob.IsFile;

        var subscriptionProgress = uploadJob.UploadProgress
            .ThrottleLast(TimeSpan.FromMilliseconds(100), timeProvider)
            .ObserveOn(timeProvider)
            .Subscribe(x =>
            {
                // Floored to a whole percent, so 0.999 becomes 99 and 100 shows only when progress
                // reaches 1.
                this._uploadPercentage = Math.Floor(x * 100);
                this.OnPropertyChanged(nameof(this.Description));
            });

        var statusProgress = uploadJob.UploadStatus
            .DistinctUntilChanged()
            .ObserveOn(timeProvider)
            .Subscribe(u =>
            {
                this._uploadStatus = u;
                this.OnPropertyChanged(nameof(this.Description));
            });

        this._subscriptions = new CompositeDisposable
        {
            subscriptionProgress,
            statusProgress
        };
    }

    public override string Description => this.GetDescription();

    public double Progress => this._uploadPercentage;

    public bool IsFile { get; }

    public string FormattedFileSize { get; }

    /// <summary>
    /// A file in the Created state shows the finalizing text only if the last upload status was
    /// BrisaTorFinalizing. Folders never show their size.
    /// </summary>
    private string GetDescription() => this.IsFile switch
    {
        true => this.JobStatus switch
        {
            JobStatus.Finished => string.Format(Translations.UploadSuccessfulWithSize, this.FormattedFileSize),
            JobStatus.Paused => string.Format(Translations.DetailedPausedText, this.FormattedFileSize, Math.Floor(this.Progress)),
            JobStatus.Failed => this.GetFailureText(),
            JobStatus.Created when this._uploadStatus == UploadJobStatus.BrisaTorFinalizing => string.Format(Translations.FinalizingEncryption, this.FormattedFileSize, Math.Floor(this.Progress)),
            _ => string.Format(Translations.UploadInProgressWithSizeAndProgress, this.FormattedFileSize, Math.Floor(this.Progress))
        },
        false => this.JobStatus switch
        {
            JobStatus.Finished => Translations.UploadSuccessful,
            JobStatus.Paused => string.Format(Translations.PausedWithPercentage, Math.Floor(this.Progress)),
            JobStatus.Failed => this.GetFailureText(),
            _ => Translations.UploadInProgress
        }
    };

    /// <summary>
    /// A recognised failure gets its label and anything else the generic upload-failed text. For
    /// files the size is prefixed, giving "size ∙ label".
    /// </summary>
    private string GetFailureText()
    {
        var failureDescription = this.GetErrorDescription();
        if (failureDescription is null)
        {
            failureDescription = Translations.UploadFailed;
        }

        if (this.IsFile)
        {
            failureDescription = this.FormattedFileSize + " ∙ " + failureDescription;
        }

        return failureDescription;
    }

    /// <summary>
    /// The toolkit generates UpgradeStorageCommand from this method for binding.
    /// </summary>
    [RelayCommand]
    private static void UpgradeStorage()
    {
        // UseShellExecute lets the system open the plans web address in the default browser
        // instead of treating it as an executable.
        Process.Start(new ProcessStartInfo("https://storage-vendor.example/plans/?utm_source=win&utm_medium=app&utm_campaign=need_more_cloud_storage&utm_id=free&pricing_variant=personal")
        {
            UseShellExecute = true
        });
    }

    public override void Dispose()
    {
        base.Dispose();
        // Disposes both stream subscriptions together.
        this._subscriptions.Dispose();
    }
}
