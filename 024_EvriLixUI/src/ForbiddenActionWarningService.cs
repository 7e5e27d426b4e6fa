/*
 * Turns two streams of forbidden-action paths into non-modal warning windows opened on the main
 * thread. Direct forbidden actions are gathered into one-second chunks, and each non-empty chunk
 * gets one window naming a locker. Reconciled forbidden actions get one window per emitted array,
 * listing the folders that contain the paths.
 */
using System.IO;
using EvriLix.Resources;
using EvriLix.Shared;
using EvriLix.Shared.Contracts;
using R3;

namespace EvriLix.UI;

internal sealed class ForbiddenActionWarningService {
    private readonly ISyncRootPathProvider _syncRootPathProvider;
    private readonly IMainThreadScheduler _mainThreadScheduler;

    public ForbiddenActionWarningService(
        IForbiddenActionsSource forbiddenActionSource,
        IInvalidReconciledActionsSource forbiddenReconciledActionsSource,
        ISyncRootPathProvider syncRootPathProvider,
        IMainThreadScheduler mainThreadScheduler,
        IExceptionHandler<ForbiddenActionWarningService> exceptionHandler
    ) {
        _mainThreadScheduler = mainThreadScheduler;

        _syncRootPathProvider = syncRootPathProvider;
        // Chunk collects every path emitted within one second into a single array, so a burst of
        // forbidden actions yields one window instead of many.
        forbiddenActionSource
            .ForbiddenActionsTargets.Chunk(TimeSpan.FromSeconds(1))
            .Where(x => x.Length > 0)
            .SelectAwait((x, ct) => ShowWarning(x))
            .SubscribeHandled(_ => { }, exceptionHandler);

        forbiddenReconciledActionsSource.ForbiddenActionsTargets
            .SelectAwait((x, ct) => ShowReconcilerWarning(x))
            .SubscribeHandled(_ => { }, exceptionHandler);
    }

    private async ValueTask ShowReconcilerWarning(string[] forbiddenPaths) {
        // Each path is reduced to its containing folder: for example, root\A\b.txt becomes root\A.
        // Duplicates are kept, so two files in one folder list that folder twice.
        var targetsFolders = forbiddenPaths.Select(p => Directory.GetParent(p)!.FullName);
        // Folders are joined with CRLF so each one appears on its own line in the dialog body.
        var concatenatedTargets = string.Join("\r\n", targetsFolders);
        await _mainThreadScheduler.InvokeAsync(
            () => {
                var viewModel = new ForbiddenActionWarningDialogViewModel() { WarningBody = concatenatedTargets };
                var dialog = new ForbiddenReconciledActionsWarningView() { DataContext = viewModel, };
                dialog.Show();
            }
        );
    }

    private async ValueTask ShowWarning(string[] x) {
        // Only the first path in the chunk decides which locker name the message shows.
        var lockerName = _syncRootPathProvider.GetLockerNameFromAbsolutePath(x.First());
        var warningMessage = string.Format(Translations.ForbiddenActionModalBody, lockerName);

        await _mainThreadScheduler.InvokeAsync(
            () => {
                var viewModel = new ForbiddenActionWarningDialogViewModel() { WarningBody = warningMessage };
                var dialog = new ForbiddenActionWarningDialogView() { DataContext = viewModel, };
                // Show, unlike ShowDialog, does not block, so several warning windows can be open
                // at once.
                dialog.Show();
            }
        );
    }
}
