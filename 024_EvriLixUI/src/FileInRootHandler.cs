/*
 * Reports aggregation results whose filtered-out changes include a create or delete directly in
 * the sync root, and supplies the warning window for them.
 */
using System.Windows;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Data;

namespace EvriLix.UI;

internal class FileInRootHandler : IRootModificationHandler {
    private readonly IMainThreadScheduler _mainThreadScheduler;
    private readonly ISyncRootPathProvider _syncRootPathProvider;

    public FileInRootHandler(IMainThreadScheduler mainThreadScheduler, ISyncRootPathProvider syncRootPathProvider) {
        _mainThreadScheduler = mainThreadScheduler;
        _syncRootPathProvider = syncRootPathProvider;
    }

    /// <summary>
    /// Handlers are sorted ascending by this value, so this one comes after the huge-upload handler
    /// at 10.
    /// </summary>
    public int OrderNo => 20;

    public bool DoesWindowMatch(Window window) => window is FilesInRootWarningDialogView;

    /// <summary>
    /// Only filtered-out changes are examined, and a single matching create or delete is enough.
    /// </summary>
    public bool CanHandle(FileAggregationResult fileAggregationResult)
        => fileAggregationResult.FilteredOutFileChanges.Any(
            f => f
                is {
                    OperationType: FileOperation.Create
                        or FileOperation.Delete,
                } &&
                 _syncRootPathProvider.IsInRoot(f.FilePath)
        );

    public Task<Window> GetWindow(FileAggregationResult fileAggregationResult) {
        // The window is constructed inside the main-thread invoke because WPF windows must be
        // created on the UI thread.
        return _mainThreadScheduler.InvokeAsync(() => (Window) new FilesInRootWarningDialogView());
    }
}
