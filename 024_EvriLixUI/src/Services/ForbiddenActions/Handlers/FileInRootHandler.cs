/*
 * Root-modification handler that asks for a files-in-root warning window when a filtered-out
 * change creates or moves an item directly into the sync root. Its order number of 20 places it
 * after handlers with lower numbers when the warning service sorts them.
 */
using System.Windows;

using EvriLix.Shared.Contracts.CloudFilter;
using EvriLix.Shared.Contracts.Reactive;
using EvriLix.Shared.Data;
using EvriLix.UI.Contracts;
using EvriLix.UI.Dialogs.Views;

namespace EvriLix.UI.Services.ForbiddenActions.Handlers;

internal class FileInRootHandler : IRootModificationHandler
{
    private readonly IMainThreadScheduler _mainThreadScheduler;
    private readonly ISyncRootPathProvider _syncRootPathProvider;

    public FileInRootHandler(
        IMainThreadScheduler mainThreadScheduler,
        ISyncRootPathProvider syncRootPathProvider
    )
    {
        _mainThreadScheduler = mainThreadScheduler;
        _syncRootPathProvider = syncRootPathProvider;
    }

    public int OrderNo => 20;

    /// <summary>
    /// The warning service uses this to avoid queueing a second window of this type while one is
    /// open or already waiting.
    /// </summary>
    public bool DoesWindowMatch(Window window) => window is FilesInRootWarningDialogView;

    public bool CanHandle(FileAggregationResult fileAggregationResult)
    {
        // The pattern binds before &&, so this reads as (Move or Create) and in the root; other
        // operation types in the root are ignored.
        return fileAggregationResult.FilteredOutFileChanges.Any(
            f => f.OperationType is Shared.Data.Enums.FileSystem.FileOperation.Move or Shared.Data.Enums.FileSystem.FileOperation.Create
            && _syncRootPathProvider.IsInRoot(f.FilePath));
    }

    /// <summary>
    /// The window is created through the main-thread scheduler because WPF windows are tied to the
    /// thread that creates them.
    /// </summary>
    public Task<Window> GetWindow(FileAggregationResult fileAggregationResult)
    {
        return _mainThreadScheduler.InvokeAsync(() => new FilesInRootWarningDialogView());
    }
}
