/*
 * Activity-list entry for an update job: a content change, a move or a rename. The constructor
 * subscribes to the job's progress stream, which stores a floored percentage and announces a
 * Description change on each value. It also copies the size and flags from the job. Description
 * checks IsContentChanged first, then IsMove, and otherwise treats the job as a rename, so a job
 * with both flags set reads as a content upload. A failed content upload shows the error text,
 * prefixed with the size for files, and a command opens the storage plans page.
 */
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using EvriLix.Shared.Core.Extensions;
using EvriLix.Shared.Data;
using EvriLix.UI.ActivityList.ViewModels.Jobs;
using EvriLix.Resources.LanguageTranslations;

namespace EvriLix.UI.ActivityList.ViewModels.V4;

public partial class UpdateJobActivityViewModelV4 : JobActivityViewModel
{
    private readonly CompositeDisposable _subscriptions;
    private double _progressPercentage;

    public UpdateJobActivityViewModelV4(UpdateJobInfo updateJob, bool canStorageBeUpgraded) : base(updateJob)
    {
        var disposable = updateJob.UpdateProgress.Subscribe(progress =>
        {
            // A progress of 0.999 is stored as 99; 100 appears only once the stream reports 1.0 or
            // more.
            _progressPercentage = Math.Floor(progress * 100);
            OnPropertyChanged(nameof(Description));
        });

        FormattedFileSize = updateJob.Size.FormatAsBytesSizeFullRange();
        IsMove = updateJob.IsMove;
        IsContentChanged = updateJob.IsContentChanged;
        IsFile = updateJob.IsFile;
        CanStorageBeUpgraded = canStorageBeUpgraded;

        _subscriptions = new CompositeDisposable();
        _subscriptions.Add(disposable);
    }

    /// <summary>
    /// The initial true is always replaced by the constructor argument.
    /// </summary>
    [ObservableProperty] private bool _canStorageBeUpgraded = true;

    public bool IsFile { get; set; }
    public bool IsMove { get; }
    public bool IsContentChanged { get; }
    public string FormattedFileSize { get; }

    public override string Description => GetDescription();

    /// <summary>
    /// Only Description gets a change notice on each progress value; this property raises none of
    /// its own.
    /// </summary>
    public double Progress => _progressPercentage;

    private string GetDescription()
    {
        if (IsContentChanged)
        {
            return JobStatus switch
            {
                Shared.Data.Enums.Jobs.JobStatus.Finished => string.Format(Translations.UploadSuccessfulWithSize,
                    FormattedFileSize),
                Shared.Data.Enums.Jobs.JobStatus.Paused => string.Format(Translations.DetailedPausedText,
                    FormattedFileSize, _progressPercentage),
                Shared.Data.Enums.Jobs.JobStatus.Fail => GetFailureText(),
                _ => string.Format(Translations.UploadInProgressWithSizeAndProgress, FormattedFileSize,
                    _progressPercentage)
            };
        }

        if (IsMove)
        {
            return JobStatus switch
            {
                Shared.Data.Enums.Jobs.JobStatus.Finished => Translations.MovingFinishedText,
                Shared.Data.Enums.Jobs.JobStatus.Fail => Translations.MovingFailedText,
                Shared.Data.Enums.Jobs.JobStatus.Paused => Translations.PausedText,
                _ => Translations.MovingInProgressText
            };
        }

        // Neither a content change nor a move, so the job is described as a rename.
        return JobStatus switch
        {
            Shared.Data.Enums.Jobs.JobStatus.Finished => Translations.RenamingFinishedText,
            Shared.Data.Enums.Jobs.JobStatus.Fail => Translations.RenamingFailedText,
            Shared.Data.Enums.Jobs.JobStatus.Paused => Translations.PausedText,
            _ => Translations.RenamingInProgressText
        };
    }

    private string GetFailureText()
    {
        // Falls back to the generic upload-failed text when the base gives no error description.
        // For a file with size text S and reason R, the result is "S ∙ R".
        var failureReason = GetErrorDescription() ?? Translations.UploadFailed;
        if (IsFile)
        {
            failureReason = $"{FormattedFileSize} ∙ {failureReason}";
        }

        return failureReason;
    }

    [RelayCommand]
    private static void UpgradeStorage()
    {
        Process.Start(new ProcessStartInfo("https://vault.example/plans/?utm_source=win&utm_medium=app&utm_campaign=need_more_cloud_storage&utm_id=free&pricing_variant=personal")
        {
            UseShellExecute = true
        });
    }

    /// <summary>
    /// Base cleanup runs first, then the progress subscription is released.
    /// </summary>
    public override void Dispose()
    {
        base.Dispose();
        _subscriptions.Dispose();
    }
}
