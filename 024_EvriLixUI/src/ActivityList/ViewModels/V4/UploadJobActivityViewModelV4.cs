/*
 * Activity-list entry for an upload job. The constructor copies the storage-upgrade flag,
 * formatted size and file flag, then subscribes to upload progress, storing Math.Floor(progress *
 * 100) and raising a Description change each time. Description branches on IsFile: files show size
 * and percentage while running or paused, while other items show plain texts and a percentage only
 * when paused. Failures use the base error description or a generic text, and a static command
 * opens the storage plans page.
 */
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using EvriLix.Shared.Core.Extensions;
using EvriLix.Shared.Data;
using EvriLix.UI.ActivityList.ViewModels.Jobs;
using EvriLix.Resources.LanguageTranslations;

namespace EvriLix.UI.ActivityList.ViewModels.V4;

public partial class UploadJobActivityViewModelV4 : JobActivityViewModel
{
    private readonly CompositeDisposable _subscriptions;
    private double _progressPercentage;

    public UploadJobActivityViewModelV4(UploadJobInfo uploadJob, bool canStorageBeUpgraded) : base(uploadJob)
    {
        CanStorageBeUpgraded = canStorageBeUpgraded;
        FormattedFileSize = uploadJob.Size.FormatAsBytesSizeFullRange();
        IsFile = uploadJob.IsFile;

        var disposable = uploadJob.UploadProgress.Subscribe(progress =>
        {
            // For example, 0.372 is stored as 37; a Description change is raised even when the
            // floored value has not moved.
            _progressPercentage = Math.Floor(progress * 100);
            OnPropertyChanged(nameof(Description));
        });
        _subscriptions = new CompositeDisposable();
        _subscriptions.Add(disposable);
    }

    public override string Description => GetDescription();
    public double Progress => _progressPercentage;
    public bool IsFile { get; }
    public string FormattedFileSize { get; }

    /// <summary>
    /// The initial true is always replaced in the constructor.
    /// </summary>
    [ObservableProperty] private bool _canStorageBeUpgraded = true;

    private string GetDescription()
    {
        if (IsFile)
        {
            return JobStatus switch
            {
                Shared.Data.Enums.Jobs.JobStatus.Finished => string.Format(Translations.UploadSuccessfulWithSize,
                    FormattedFileSize),
                Shared.Data.Enums.Jobs.JobStatus.Paused => string.Format(Translations.DetailedPausedText,
                    FormattedFileSize, Progress),
                Shared.Data.Enums.Jobs.JobStatus.Fail => GetFailureText(),
                _ => string.Format(Translations.UploadInProgressWithSizeAndProgress, FormattedFileSize, Progress)
            };
        }

        return JobStatus switch
        {
            Shared.Data.Enums.Jobs.JobStatus.Finished => Translations.UploadSuccessful,
            Shared.Data.Enums.Jobs.JobStatus.Fail => GetFailureText(),
            Shared.Data.Enums.Jobs.JobStatus.Paused => string.Format(Translations.PausedWithPercentage, Progress),
            _ => Translations.UploadInProgress
        };
    }

    private string GetFailureText()
    {
        var failureReason = GetErrorDescription() ?? Translations.UploadFailed;
        // Files get the size prefix; for non-file items the reason is shown alone.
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

    public override void Dispose()
    {
        base.Dispose();
        // Releasing the subscription stops further progress updates from reaching this object.
        _subscriptions.Dispose();
    }
}
