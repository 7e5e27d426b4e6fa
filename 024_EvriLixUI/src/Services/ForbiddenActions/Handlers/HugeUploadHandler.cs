/*
 * Root-modification handler that asks for a huge-upload warning window when one aggregation result
 * creates more than 40 items in the sync root. It has order number 10, so the warning service
 * shows it before handlers with higher numbers. The count is computed again when the window is
 * built and passed to a view model factory.
 */
using System.Windows;

using EvriLix.Shared.Contracts.CloudFilter;
using EvriLix.Shared.Contracts.Reactive;
using EvriLix.Shared.Data;
using EvriLix.UI.Contracts;
using EvriLix.UI.Dialogs.ViewModels;
using EvriLix.UI.Dialogs.Views;

namespace EvriLix.UI.Services.ForbiddenActions.Handlers;

internal class HugeUploadHandler : IRootModificationHandler
{
    /// <summary>
    /// Strict comparison: 41 creates in the root trigger the warning, 40 do not.
    /// </summary>
    private const int NEW_FOLDERS_HUGE_BATCH_WARNING_THRESHOLD = 40;
    private readonly Func<int, HugeUploadWarningDialogViewModel> _hugeUploadViewModelFactory;
    private readonly ISyncRootPathProvider _syncRootPathProvider;
    private readonly IMainThreadScheduler _mainThreadScheduler;

    public HugeUploadHandler(
        Func<int, HugeUploadWarningDialogViewModel> hugeUploadViewModelFactory,
        ISyncRootPathProvider syncRootPathProvider,
        IMainThreadScheduler mainThreadScheduler
    )
    {
        _hugeUploadViewModelFactory = hugeUploadViewModelFactory;
        _syncRootPathProvider = syncRootPathProvider;
        _mainThreadScheduler = mainThreadScheduler;
    }

    public int OrderNo => 10;

    public bool DoesWindowMatch(Window window) => window is HugeUploadWarningDialogView;

    public bool CanHandle(FileAggregationResult fileAggregationResult)
    {
        // Counts only Create operations whose path is in the root; moves and changes elsewhere do
        // not count.
        return fileAggregationResult.AggregatedFileChanges.Count(a => a.OperationType is Shared.Data.Enums.FileSystem.FileOperation.Create && _syncRootPathProvider.IsInRoot(a.FilePath)) > NEW_FOLDERS_HUGE_BATCH_WARNING_THRESHOLD;
    }

    public Task<Window> GetWindow(FileAggregationResult fileAggregationResult)
    {
        // Recomputed with the same filter as CanHandle, so the dialog reports the number that
        // triggered it.
        int count = fileAggregationResult.AggregatedFileChanges.Count(a => a.OperationType is Shared.Data.Enums.FileSystem.FileOperation.Create && _syncRootPathProvider.IsInRoot(a.FilePath));
        // The view model is built on the calling thread; only the window is created on the main
        // thread.
        var hugeUploadViewModel = _hugeUploadViewModelFactory.Invoke(count);
        return _mainThreadScheduler.InvokeAsync(() => new HugeUploadWarningDialogView() { DataContext = hugeUploadViewModel });
    }
}
