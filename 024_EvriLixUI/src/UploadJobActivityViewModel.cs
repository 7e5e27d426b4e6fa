/*
 * Shows an upload job's description and percentage, built from the job status, the file size and
 * the latest upload status. Two R3 subscriptions, observed on the given time provider, store
 * progress and upload status in private fields and raise the Description change. Dispose ends both
 * after the base cleanup. An upgrade command opens a storage plan web page.
 */
using System;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using EvriLix.Resources;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Core;
using EvriLix.Shared.Data;
using R3;

namespace EvriLix.UI;

public partial class UploadJobActivityViewModel : JobActivityViewModel
{
    private const string UpgradeCloudStoragePlanWebPageUrl =
        "https://www.files.example/plans/?utm_source=win&utm_medium=app&utm_campaign=need_more_cloud_storage&utm_id=free&pricing_variant=personal";

    /// <summary>
    /// Starts true and is overwritten by the constructor argument.
    /// </summary>
    [ObservableProperty]
    private bool _canStorageBeUpgraded = true;

    private readonly IProcessStartService _processStartService;

    private readonly CompositeDisposable _subscriptions;

    private double _uploadPercentage;

    private UploadJobStatus _uploadStatus;

    public UploadJobActivityViewModel(
        UploadJobInfo uploadJob,
        TimeProvider timeProvider,
        bool canStorageBeUpgraded,
        IProcessStartService processStartService) :
        base(uploadJob)
    {
        _processStartService = processStartService;
        CanStorageBeUpgraded = canStorageBeUpgraded;

        // The size text is computed once here, and every later description string reuses it.
        FormattedFileSize = uploadJob.Size.FormatAsBytesSizeFullRange();
        IsFile            = uploadJob.IsFile;

        // Throttling passes on at most one value per 100 ms window, the latest one. Each value is
        // treated as a fraction and floored, so 0.4567 becomes 45.
        var uploadPercentageSubscription = uploadJob
                                           .UploadProgress
                                           .ThrottleLast(TimeSpan.FromMilliseconds(100), timeProvider)
                                           .ObserveOn(timeProvider)
                                           .Subscribe(x =>
                                           {
                                               _uploadPercentage = Math.Floor(x * 100);

                                               OnPropertyChanged(nameof(Description));
                                           });

        // Repeated identical statuses are dropped, so Description is raised again only on actual
        // transitions.
        var uploadStatusSubscription = uploadJob
                                       .UploadStatus
                                       .DistinctUntilChanged()
                                       .ObserveOn(timeProvider)
                                       .Subscribe(u =>
                                       {
                                           _uploadStatus = u;

                                           OnPropertyChanged(nameof(Description));
                                       });

        _subscriptions = [uploadPercentageSubscription, uploadStatusSubscription];
    }

    public override string Description => GetDescription();
    public double          Progress    => _uploadPercentage;
    public bool            IsFile      { get; }

    public string FormattedFileSize { get; }

    /// <summary>
    /// Files get size-aware texts, and folders get shorter ones.
    /// </summary>
    private string GetDescription()
    {
        if (IsFile)
        {
            // While the job is started, any upload status other than Uploading shows the
            // finalizing encryption text instead of the in-progress text.
            return JobStatus switch
            {
                JobStatus.Succeeded => string.Format(Translations.UploadSuccessfulWithSize, FormattedFileSize),
                JobStatus.Paused => string.Format(
                    Translations.DetailedPausedText,
                    FormattedFileSize,
                    Math.Floor(Progress)),
                JobStatus.Failed => GetFailureText(),
                JobStatus.Started =>
                    _uploadStatus != UploadJobStatus.Uploading
                        ? string.Format(
                            Translations.FinalizingEncryption,
                            FormattedFileSize,
                            Math.Floor(Progress))
                        : string.Format(
                            Translations.UploadInProgressWithSizeAndProgress,
                            FormattedFileSize,
                            Math.Floor(Progress)),
                _ => string.Format(
                    Translations.UploadInProgressWithSizeAndProgress,
                    FormattedFileSize,
                    Math.Floor(Progress))
            };
        }

        // For folders, only the paused state includes a percentage.
        return JobStatus switch
        {
            JobStatus.Succeeded => Translations.UploadSuccessful,
            JobStatus.Failed    => GetFailureText(),
            JobStatus.Paused    => string.Format(Translations.PausedWithPercentage, Math.Floor(Progress)),
            _                   => Translations.UploadInProgress
        };
    }

    /// <summary>
    /// Prefers the base error description over the generic upload failure text. For files, the size
    /// text is put in front, joined by ' ∙ '.
    /// </summary>
    private string GetFailureText()
    {
        var errorDescription = GetErrorDescription() ?? Translations.UploadFailed;
        if (IsFile)
        {
            errorDescription = FormattedFileSize + " ∙ " + errorDescription;
        }

        return errorDescription;
    }

    [RelayCommand]
    private void UpgradeStorage()
    {
        // Opens the fixed plan page address through the process start service.
        _processStartService.StartProcess(UpgradeCloudStoragePlanWebPageUrl);
    }

    public override void Dispose()
    {
        // Base cleanup runs first and then both subscriptions are disposed. After that, no more
        // Description changes are raised.
        base.Dispose();

        _subscriptions.Dispose();
    }
}
