/*
 * Watches per-tree size updates and, once background jobs finish, shows one blocking warning
 * dialog if any tree's size rose past a configured threshold. Each size update records that tree's
 * latest value and marks the tree when it crosses the threshold upward. Whenever the active job
 * count drops to zero, pending marks are cleared and a single dialog is shown on the main thread.
 * Both dictionaries are shared by the two subscriptions under one lock.
 */
using Microsoft.Extensions.Logging;
using EvriLix.Shared;
using EvriLix.Shared.Contracts;
using R3;

namespace EvriLix.UI;

internal class BigLockerWarningService : IDisposable {
    /// <summary>
    /// Last reported size for each tree id, kept so the next update can tell whether the threshold
    /// was just crossed.
    /// </summary>
    private readonly Dictionary<Guid, long> _sizePerTree = new();

    /// <summary>
    /// Trees that crossed the threshold since the last warning; entries are only ever set to false,
    /// so any entry means a warning is pending.
    /// </summary>
    private readonly Dictionary<Guid, bool> _lockersToShowModalFor = new();

    private readonly IMainThreadScheduler _mainThreadScheduler;
    private readonly ILogger<BigLockerWarningService> _logger;
    /// <summary>
    /// Guards both dictionaries, which the size subscription and the job-count subscription touch
    /// from different callbacks.
    /// </summary>
    private readonly object _sync = new object();
    private readonly IDisposable _subscription;
    private bool _isDialogShown;

    public BigLockerWarningService(
        IExceptionHandler<BigLockerWarningService> exceptionHandler,
        ITreeItemUpdatesSource treeItemUpdatesSource,
        IAppSettingsRepository appSettingsRepository,
        IRuntimeInformation runtimeInformation,
        IMainThreadScheduler mainThreadScheduler,
        ILogger<BigLockerWarningService> logger,
        IJobsReader jobsReader
    ) {
        _mainThreadScheduler = mainThreadScheduler;
        _logger = logger;

        var threshold = new Lazy<double>(
            () => {
                // The setting is in megabytes and is converted to bytes. In prod, a setting of 100
                // gives 104857600 and is clamped to 52428800, and a setting of 10 is raised to
                // 20971520; the Lazy reads the setting once, on first use.
                var threshold = appSettingsRepository.GetBigLockerWarningThresholdMb() * 1024 * 1024;
                if (!runtimeInformation.IsProd()) {
                    return threshold;
                }
                // In prod we never want to allow lowering to < 20 or raising to > 50 for our participants
                return Math.Clamp(threshold, 20 * 1024 * 1024, 50 * 1024 * 1024);
            }
        );

        _subscription = treeItemUpdatesSource
                        .TreeItemUpdating
                        .SubscribeHandled(
                             tuple => {
                                 lock (_sync) {
                                     // An unseen tree yields 0, so its first report above the
                                     // threshold counts as a crossing.
                                     var previousValue = _sizePerTree.GetValueOrDefault(tuple.Item1);
                                     _sizePerTree[tuple.Item1] = tuple.Item2;

                                     // Only upward crossings mark a tree: with a 20 MiB threshold,
                                     // 19→21 MiB marks it, 21→22 MiB does not, and a drop below
                                     // followed by another rise marks it again.
                                     if (tuple.Item2 > threshold.Value && previousValue <= threshold.Value) {
                                         _lockersToShowModalFor[tuple.Item1] = false;
                                     }
                                 }
                             },
                             exceptionHandler
                         );

        // Where active jobs is 0 AND (until active jobs goes to 0 again), we should show all threshold warnings
        jobsReader
            .ActiveJobs.ObserveCountChanged()
            .Where(x => x == 0)
            .Select(
                 _ => {
                     var shouldShowWarning = false;

                     lock (_sync) {
                         if (_lockersToShowModalFor.Values.Any(x => !x)) {
                             shouldShowWarning = true;
                             // Clearing here means each crossing produces at most one warning.
                             _lockersToShowModalFor.Clear();
                         }
                     }

                     return shouldShowWarning;
                 }
             )
            .Where(x => x)
            .SelectAwait(
                 _ => {
                     return ShowWarning();
                 },
                 AwaitOperation.Sequential,
                 true
             )
            .SubscribeHandled(_ => { }, exceptionHandler);
    }

    private async ValueTask ShowWarning() {
        try {
            await _mainThreadScheduler.InvokeAsync(
                () => {
                    // A second request that runs on the main thread while the dialog is still open
                    // returns without opening another one; the finally resets the flag even if
                    // showing the dialog throws.
                    if (_isDialogShown) {
                        return;
                    }
                    _isDialogShown = true;
                    try {
                        _logger.LogWarning("Showing big locker warning");
                        var dialog = new BigLockerWarningDialogView();
                        dialog.ShowDialog(); // this blocks the thread, till the user closes the dialog
                    }
                    finally {
                        _isDialogShown = false;
                    }
                }
            );
        }
        catch (Exception) {
            // Intentionally ignored because startup path is more important than not being able to show a modal.
        }
    }

    public void Dispose() {
        _subscription.Dispose();
    }
}
