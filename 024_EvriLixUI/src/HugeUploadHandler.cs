/*
 * Recognises aggregation results with many creates in the sync root and builds a warning window
 * that shows the count.
 */
using System.Windows;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Data;

namespace EvriLix.UI;

internal class HugeUploadHandler : IRootModificationHandler {
    /// <summary>
    /// The check is strictly greater than, so 40 creates show no warning and 41 do.
    /// </summary>
    private const int NEW_FOLDERS_HUGE_BATCH_WARNING_THRESHOLD = 40;
    private readonly Func<int, HugeUploadWarningDialogViewModel> _hugeUploadViewModelFactory;
    private readonly ISyncRootPathProvider _syncRootPathProvider;
    private readonly IMainThreadScheduler _mainThreadScheduler;

    public HugeUploadHandler(
        Func<int, HugeUploadWarningDialogViewModel> hugeUploadViewModelFactory,
        ISyncRootPathProvider syncRootPathProvider,
        IMainThreadScheduler mainThreadScheduler
    ) {
        _hugeUploadViewModelFactory = hugeUploadViewModelFactory;
        _syncRootPathProvider = syncRootPathProvider;
        _mainThreadScheduler = mainThreadScheduler;
    }

    public int OrderNo => 10;

    public bool DoesWindowMatch(Window window) => window is HugeUploadWarningDialogView;

    /// <summary>
    /// Counts create operations among the aggregated changes whose paths are in the root.
    /// </summary>
    public bool CanHandle(FileAggregationResult fileAggregationResult)
        => fileAggregationResult.AggregatedFileChanges.Count(
               a => a.OperationType is FileOperation.Create && _syncRootPathProvider.IsInRoot(a.FilePath)
           ) >
           NEW_FOLDERS_HUGE_BATCH_WARNING_THRESHOLD;

    public Task<Window> GetWindow(FileAggregationResult fileAggregationResult) {
        // The same count is recomputed here with the same predicate.
        var allFolderCreates = fileAggregationResult.AggregatedFileChanges.Count(
            a => a.OperationType is FileOperation.Create && _syncRootPathProvider.IsInRoot(a.FilePath)
        );

        // The view model is built on the calling thread, and only the window is created on the
        // main thread.
        var hugeUploadViewModel = _hugeUploadViewModelFactory(allFolderCreates);

        return _mainThreadScheduler.InvokeAsync(
            () => (Window) new HugeUploadWarningDialogView { DataContext = hugeUploadViewModel, }
        );
    }
}
