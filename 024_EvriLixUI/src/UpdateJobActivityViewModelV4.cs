/*
 * Builds the activity item for an update job, whose Description depends on whether the content
 * changed, the item moved, or it was renamed. A progress subscription set up in the constructor
 * keeps a floored percentage and raises Description changes until Dispose releases it.
 * CanStorageBeUpgraded and the generated UpgradeStorageCommand give the view an upgrade action to
 * bind to.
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

public partial class UpdateJobActivityViewModelV4 : JobActivityViewModel
{
    private readonly CompositeDisposable _subscriptions;
    private readonly IProcessStartService _processStartService;

    /// <summary>
    /// The ObservableProperty attribute generates CanStorageBeUpgraded with change notification,
    /// and the constructor overwrites the true default with its argument.
    /// </summary>
    [ObservableProperty]
    private bool _canStorageBeUpgraded = true;

    private double _progressPercentage;

    public UpdateJobActivityViewModelV4(
        UpdateJobInfo updateJob,
        bool canStorageBeUpgraded,
        IProcessStartService processStartService)
        : base(updateJob)
    {
        _processStartService = processStartService;
        // Scaling by 100 and flooring turns 0.4567 into 45. DistinctUntilChanged then drops
        // repeats, so Description is announced at most once per whole-percent step.
        var progressSubscription = updateJob.UpdateProgress
            .Select(progress => Math.Floor(progress * 100))
            .DistinctUntilChanged()
            .Subscribe(progress =>
            {
                _progressPercentage = progress;
                OnPropertyChanged(nameof(Description));
            });

        FormattedFileSize = updateJob.Size.FormatAsBytesSizeFullRange();
        IsMove = updateJob.IsMove;
        IsContentChanged = updateJob.IsContentChanged;
        IsFile = updateJob.IsFile;
        CanStorageBeUpgraded = canStorageBeUpgraded;

        _subscriptions = new CompositeDisposable
        {
            progressSubscription,
        };
    }

    public bool IsFile { get; set; }

    public bool IsMove { get; }

    public bool IsContentChanged { get; }

    public string FormattedFileSize { get; }

    public override string Description => GetDescription();

    public double Progress => _progressPercentage;

    private string GetDescription()
    {
        // Content changes take precedence, so a content-changed move still shows upload texts.
        // Only jobs whose content did not change choose between move and rename texts by IsMove.
        if (IsContentChanged)
        {
            return JobStatus switch
            {
                JobStatus.Finished => string.Format(Translations.UploadSuccessfulWithSize, FormattedFileSize),
                JobStatus.Paused => string.Format(Translations.DetailedPausedText, FormattedFileSize, _progressPercentage),
                JobStatus.Failed => GetFailureText(),
                _ => string.Format(Translations.UploadInProgressWithSizeAndProgress, FormattedFileSize, _progressPercentage),
            };
        }
        else
        {
            if (IsMove)
            {
                return JobStatus switch
                {
                    JobStatus.Finished => Translations.MovingFinishedText,
                    JobStatus.Failed => Translations.MovingFailedText,
                    JobStatus.Paused => Translations.PausedText,
                    _ => Translations.MovingInProgressText,
                };
            }
            else
            {
                // A job with neither changed content nor IsMove set is treated as a rename.
                return JobStatus switch
                {
                    JobStatus.Finished => Translations.RenamingFinishedText,
                    JobStatus.Failed => Translations.RenamingFailedText,
                    JobStatus.Paused => Translations.PausedText,
                    _ => Translations.RenamingInProgressText,
                };
            }
        }
    }

    private string GetFailureText()
    {
        // When GetErrorDescription returns null, the generic upload-failed text is used instead.
        var errorDescription = GetErrorDescription() ?? Translations.UploadFailed;

        // For files, the formatted size and a middle-dot separator are prefixed to the error text.
        // Otherwise the text is returned unchanged.
        if (IsFile)
        {
            errorDescription = FormattedFileSize + " ∙ " + errorDescription;
        }

        return errorDescription;
    }

    /// <summary>
    /// The generated command asks the process start service to open a fixed plans address. It does
    /// not check CanStorageBeUpgraded itself.
    /// </summary>
    [RelayCommand]
    private void UpgradeStorage() => _processStartService.StartProcess("https://vendor.example/plans/?utm_source=win&utm_medium=app&utm_campaign=need_more_cloud_storage&utm_id=free&pricing_variant=personal");

    public override void Dispose()
    {
        base.Dispose();
        // Releasing the subscriptions ends progress updates for this item.
        _subscriptions.Dispose();
    }
}
