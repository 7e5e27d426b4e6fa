/*
 * Builds the activity item for an upload job and chooses its texts by whether the item is a file.
 * Files show their size and whole-number progress, while other items show shorter texts with a
 * percentage only while paused. The constructor's progress subscription keeps the floored
 * percentage and raises Description changes until Dispose.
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

public partial class UploadJobActivityViewModelV4 : JobActivityViewModel
{
    private readonly CompositeDisposable _subscriptions;
    private readonly IProcessStartService _processStartService;

    [ObservableProperty]
    private bool _canStorageBeUpgraded = true;

    private double _progressPercentage;

    public UploadJobActivityViewModelV4(UploadJobInfo uploadJob, bool canStorageBeUpgraded, IProcessStartService processStartService)
        : base(uploadJob)
    {
        _processStartService = processStartService;
        // These values are assigned before subscribing, so a progress value delivered during
        // Subscribe already sees the size and IsFile when Description is read.
        CanStorageBeUpgraded = canStorageBeUpgraded;
        FormattedFileSize = uploadJob.Size.FormatAsBytesSizeFullRange();
        IsFile = uploadJob.IsFile;

        // Flooring after scaling by 100 turns 0.999 into 99, so the percentage reaches 100 only
        // when progress reaches exactly 1.
        var progressSubscription = uploadJob.UploadProgress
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
    }

    public override string Description => GetDescription();

    public double Progress => _progressPercentage;

    public bool IsFile { get; }

    public string FormattedFileSize { get; }

    private string GetDescription()
    {
        // The Paused and in-progress file texts both show size and percentage, and Failed shares
        // GetFailureText with the non-file branch.
        if (IsFile)
        {
            return JobStatus switch
            {
                JobStatus.Finished => string.Format(Translations.UploadSuccessfulWithSize, FormattedFileSize),
                JobStatus.Paused => string.Format(Translations.DetailedPausedText, FormattedFileSize, Progress),
                JobStatus.Failed => GetFailureText(),
                _ => string.Format(Translations.UploadInProgressWithSizeAndProgress, FormattedFileSize, Progress),
            };
        }
        else
        {
            // Non-file items show no size, and progress appears only in the Paused text.
            return JobStatus switch
            {
                JobStatus.Finished => Translations.UploadSuccessful,
                JobStatus.Failed => GetFailureText(),
                JobStatus.Paused => string.Format(Translations.PausedWithPercentage, Progress),
                _ => Translations.UploadInProgress,
            };
        }
    }

    private string GetFailureText()
    {
        var errorDescription = GetErrorDescription() ?? Translations.UploadFailed;

        if (IsFile)
        {
            // The size prefix is added only for files, which matches the file branch that shows
            // the size in its other texts.
            errorDescription = FormattedFileSize + " ∙ " + errorDescription;
        }

        return errorDescription;
    }

    /// <summary>
    /// The generated UpgradeStorageCommand opens a fixed plans address through the process start
    /// service.
    /// </summary>
    [RelayCommand]
    private void UpgradeStorage() => _processStartService.StartProcess("https://vendor.example/plans/?utm_source=win&utm_medium=app&utm_campaign=need_more_cloud_storage&utm_id=free&pricing_variant=personal");

    public override void Dispose()
    {
        base.Dispose();
        _subscriptions.Dispose();
    }
}
