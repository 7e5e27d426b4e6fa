/*
 * Warns the user once large sync trees have finished their work. Tree size updates record each
 * tree's latest size and flag a tree when its size first rises above a configured threshold. When
 * the active job count drops to zero, all pending flags are cleared and a single modal warning is
 * shown on the main thread. Both streams share the two dictionaries under one lock, so flags set
 * during an upload wait until every job is done.
 */
using Microsoft.Extensions.Logging;

using EvriLix.Shared.Contracts;
using EvriLix.Shared.Contracts.AppSettings;
using EvriLix.Shared.Contracts.JobsModule;
using EvriLix.Shared.Contracts.Reactive;
using EvriLix.Shared.Contracts.Reactive.Observable;
using EvriLix.Shared;
using EvriLix.UI.Dialogs.Views;

using R3;

namespace EvriLix.UI.Services.ForbiddenActions;

internal class BigLockerWarningService : IDisposable
{
    private readonly IMainThreadScheduler _mainThreadScheduler;
    private readonly ILogger<BigLockerWarningService> _logger;
    /// <summary>
    /// Touched only inside the main-thread callback, so it needs no lock; it stops a second dialog
    /// opening while one is still up.
    /// </summary>
    private bool _isDialogShown;

    /// <summary>
    /// Last reported size per tree id, so each update can be compared with the previous one.
    /// </summary>
    private readonly Dictionary<Guid, long> _sizePerTree = new();
    /// <summary>
    /// A value of false marks a tree that still needs a warning; entries are added only on an
    /// upward threshold crossing and removed all at once when shown.
    /// </summary>
    private readonly Dictionary<Guid, bool> _lockersToShowModalFor = new();
    private readonly object _sync = new();
    private readonly IDisposable _subscription;

    public BigLockerWarningService(
        Shared.Contracts.Exceptions.IExceptionHandler<BigLockerWarningService> exceptionHandler,
        ITreeItemUpdatesSource treeItemUpdatesSource,
        IAppSettingsRepository appSettingsRepository,
        IRuntimeInformation runtimeInformation,
        IMainThreadScheduler mainThreadScheduler,
        ILogger<BigLockerWarningService> logger,
        IJobsReader jobsReader)
    {
        _mainThreadScheduler = mainThreadScheduler;
        _logger = logger;

        // Computed on the first size update rather than at construction, so the settings are read
        // only when a size is first checked; the setting is in megabytes and is turned into bytes.
        var threshold = new Lazy<double>(() =>
        {
            var value = appSettingsRepository.GetBigLockerWarningThresholdMb() * 1024 * 1024;

            if (!runtimeInformation.IsProd())
            {
                return value;
            }

            // Clamp max positive threshold to 50 MB and min positive threshold to 20 MB
            return Math.Clamp(value, 20 * 1024 * 1024, 50 * 1024 * 1024);
        });

        _subscription = treeItemUpdatesSource.TreeItemUpdating
            .SubscribeHandled(tuple =>
            {
                lock (_sync)
                {
                    // An unknown tree defaults to size 0, so its first report above the threshold
                    // counts as a crossing.
                    long oldSize = _sizePerTree.GetValueOrDefault(tuple.Item1);
                    _sizePerTree[tuple.Item1] = tuple.Item2;

                    bool isSizeBecomeInvalid = tuple.Item2 > threshold.Value;
                    bool isOldSizeValid = oldSize <= threshold.Value;

                    // Only a change from at or below the threshold to above it flags the tree, so
                    // a tree that stays large is not flagged again on every update.
                    if (isSizeBecomeInvalid && isOldSizeValid)
                    {
                        _lockersToShowModalFor[tuple.Item1] = false;
                    }
                }
            }, exceptionHandler);

        // Each time the count reaches zero the pending flags are checked and cleared inside the
        // lock, so one batch of flags produces one warning.
        jobsReader.ActiveJobs.ObserveCountChanged() // Listen to ObservableCollection count
            .Where(count => count == 0) // Where all jobs are done
            .Select(_ =>
            {
                bool hasFriesToShowModalFor = false;
                lock (_sync)
                {
                    if (_lockersToShowModalFor.Values.Any(x => x == false))
                    {
                        hasFriesToShowModalFor = true;
                        _lockersToShowModalFor.Clear();
                    }
                }

                return hasFriesToShowModalFor;
            })
            .Where(hasFilesToShowModalFor => hasFilesToShowModalFor)
            .SelectAwait(async _ => await ShowWarning(), AwaitOperation.Sequential, true)
            .SubscribeHandled(exceptionHandler);
    }

    /// <summary>
    /// Marshals to the main thread and blocks there in a modal dialog until the user closes it; any
    /// exception is swallowed so the stream keeps running.
    /// </summary>
    private async ValueTask ShowWarning()
    {
        try
        {
            await _mainThreadScheduler.InvokeAsync(() =>
            {
                if (_isDialogShown)
                {
                    return;
                }

                _isDialogShown = true;

                try
                {
                    _logger.LogWarning($"Showing big locker warning");
                    new BigLockerWarningDialogView().ShowDialog();
                }
                finally
                {
                    _isDialogShown = false;
                }
            });
        }
        catch (Exception)
        {
            // ignore
        }
    }

    /// <summary>
    /// Ends the tree size subscription.
    /// </summary>
    public void Dispose()
    {
        _subscription.Dispose();
    }
}
