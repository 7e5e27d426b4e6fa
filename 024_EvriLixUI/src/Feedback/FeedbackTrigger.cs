/*
 * Decides when to show the feedback rating banner by watching upload jobs in batches. Init checks
 * the feature flag and the dismissed setting, then builds a filtered view of in-progress uploads
 * whose count drives OnStateChanged. A batch starts when the first upload becomes active and ends
 * when none remain. StartBatch records which uploads had already failed or completed, so EndBatch
 * counts only new outcomes. The banner turns on at most once per instance, after which the
 * subscription is dropped.
 */
using FeatureConfig.Abstractions;

using Microsoft.Extensions.Logging;

using EvriLix.Shared.Contracts.AppSettings;
using EvriLix.Shared.Contracts.JobsModule;
using EvriLix.Shared.Data;
using EvriLix.Shared;

using ObservableCollections;

using R3;

using System.Collections.Immutable;

namespace EvriLix.UI.Feedback;

internal sealed class FeedbackTrigger : IFeedbackTrigger, IDisposable
{
    private readonly IJobsReader _jobsReader;
    private readonly IFeatureConfig _featureConfig;
    private readonly IAppSettingsRepository _appSettingsRepository;
    private readonly ILogger<FeedbackTrigger> _logger;
    /// <summary>
    /// Starts false and is only ever set to true here; consumers read it through ShowRatingBanner.
    /// </summary>
    private readonly BindableReactiveProperty<bool> _showRatingBanner = new(false);

    private ISynchronizedView<JobInfo, JobInfo>? _activeUploads;
    private IDisposable? _subscription;
    /// <summary>
    /// Minimum number of uploads that must newly complete within one batch for the banner to
    /// appear.
    /// </summary>
    private int _batchThreshold;
    /// <summary>
    /// Ids captured at batch start so EndBatch ignores failures and completions left over from
    /// earlier batches.
    /// </summary>
    private ImmutableHashSet<Guid> _failedAtBatchStart = ImmutableHashSet<Guid>.Empty;
    private ImmutableHashSet<Guid> _successfulAtBatchStart = ImmutableHashSet<Guid>.Empty;
    
    public FeedbackTrigger(IJobsReader jobsReader, IFeatureConfig featureConfig, IAppSettingsRepository appSettingsRepository, ILogger<FeedbackTrigger> logger)
    {
        _jobsReader = jobsReader;
        _featureConfig = featureConfig;
        _appSettingsRepository = appSettingsRepository;
        _logger = logger;
    }
    
    public IReadOnlyBindableReactiveProperty<bool> ShowRatingBanner => _showRatingBanner;

    /// <summary>
    /// If either early check returns, no view or subscription is created, so ShowRatingBanner stays
    /// false and Dispose only releases the property.
    /// </summary>
    public async Task Init()
    {
        bool enabled = await _featureConfig.GetFeedbackVisibleFlag();
        if (enabled is false)
        {
            _logger.LogInformation("Feedback rating banner init aborted: feature flag disabled");
            return;
        }

        if (_appSettingsRepository.IsFeedbackBannerDismissed())
        {
            _logger.LogInformation("Feedback rating banner init aborted: already rated or banner discarded by user");
            return;
        }

        _batchThreshold = await _featureConfig.GetFeedbackBatchThreshold();
        _logger.LogInformation("Feedback rating banner initialized with batch threshold {Threshold}", _batchThreshold);
        
        _batchThreshold = await _featureConfig.GetFeedbackBatchThreshold();

        // The view mirrors every job, but the filter keeps only in-progress uploads, so its count
        // is the number of active uploads.
        _activeUploads = _jobsReader.Jobs.CreateView(j => j);
        _activeUploads.AttachFilter(j => j is UploadJobInfo && j.Status == JobStatus.InProgress);
        
        // Mapping the count to a bool and dropping repeats means OnStateChanged runs only when
        // activity switches between none and some. For example, counts 1, 2, 1, 0 produce true and
        // then false.
        _subscription = _activeUploads
            .ObserveCountChanged()
            .Select(static activeUploads => activeUploads > 0)
            .DistinctUntilChanged()
            .Subscribe(OnStateChanged);
    }

    private void OnStateChanged(bool isUploading)
    {
        if (isUploading)
        {
            StartBatch();
            return;
        }

        EndBatch();
    }

    private void StartBatch()
    {
        _failedAtBatchStart = SnapshotUploadIds(JobStatus.Failed);
        _successfulAtBatchStart = SnapshotUploadIds(JobStatus.Completed);
    }

    private void EndBatch()
    {
        var failed = SnapshotUploadIds(JobStatus.Failed);
        // Any upload that failed during the batch suppresses the banner for this batch, however
        // many others succeeded.
        if (failed.Except(_failedAtBatchStart).IsEmpty is false)
        {
            return;
        }
        
        var uploaded = SnapshotUploadIds(JobStatus.Completed);
        // Example: threshold 3, completed ids {A} at start and {A,B,C,D} now gives {B,C,D}. That
        // is a count of 3, so the banner shows; with only two new ids it would not.
        var newlyUploaded = uploaded.Except(_successfulAtBatchStart);

        if (newlyUploaded.Count < _batchThreshold)
        {
            return;
        }

        _showRatingBanner.Value = true;
        // Stops further batch tracking once the banner is on; the filtered view itself lives until
        // Dispose.
        _subscription?.Dispose();
    }

    /// <summary>
    /// Reads the full job list rather than the filtered view, so uploads in every status are
    /// visible.
    /// </summary>
    private ImmutableHashSet<Guid> SnapshotUploadIds(JobStatus status)
    {
        return _jobsReader.Jobs
            .OfType<UploadJobInfo>()
            .Where(upload => upload.Status == status)
            .Select(j => j.Id)
            .ToImmutableHashSet();
    }
    
    public void Dispose()
    {
        _subscription?.Dispose();
        _activeUploads?.Dispose();
        _showRatingBanner.Dispose();
    }
}
