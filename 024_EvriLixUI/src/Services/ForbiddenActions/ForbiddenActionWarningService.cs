/*
 * Shows non-modal WPF warnings for two streams of forbidden file actions. Paths from the first
 * stream are gathered into one-second batches, and each non-empty batch gives one dialog naming
 * the locker of its first path. Each array from the reconciler stream gives one dialog listing the
 * parent folders of its paths. Both dialogs are built and shown through the main-thread scheduler,
 * because WPF windows must be created on the UI thread.
 */
using EvriLix.Resources.LanguageTranslations;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Contracts.CloudFilter;
using EvriLix.Shared.Contracts.Reactive;
using EvriLix.Shared.Contracts.Reactive.Observable;
using EvriLix.Shared.ControlFlow;
using EvriLix.Shared.Data;
using EvriLix.Shared;
using EvriLix.UI.Dialogs.ViewModels;
using EvriLix.UI.Dialogs.Views;

namespace EvriLix.UI.Services.ForbiddenActions;

internal sealed class ForbiddenActionWarningService
{
    private readonly ISyncRootPathProvider _syncRootPathProvider;
    private readonly IMainThreadScheduler _mainThreadScheduler;

    public ForbiddenActionWarningService(
        IForbiddenActionsSource forbiddenActionSource,
        IInvalidReconciledActionsSource forbiddenReconciledActionsSource,
        ISyncRootPathProvider syncRootPathProvider,
        IMainThreadScheduler mainThreadScheduler,
        Shared.Contracts.Exceptions.IExceptionHandler<ForbiddenActionWarningService> exceptionHandler
    )
    {
        _mainThreadScheduler = mainThreadScheduler;
        _syncRootPathProvider = syncRootPathProvider;

        // Batching means a burst of forbidden actions within a second produces one dialog, not one
        // dialog per path.
        forbiddenActionSource.ForbiddenActionsTargets
            .Chunk(TimeSpan.FromSeconds(1))
            .Where(x => x.Length > 0)
            .SelectAwait(async (x, ct) => await ShowWarning(x))
            .SubscribeHandled(exceptionHandler);

        forbiddenReconciledActionsSource.ForbiddenActionsTargets
            .SelectAwait(async (x, ct) => await ShowReconcilerWarning(x))
            .SubscribeHandled(exceptionHandler);
    }

    /// <summary>
    /// Lists folders rather than files, one per line: a path like C:\Sync\A\file.txt is shown as
    /// C:\Sync\A.
    /// </summary>
    private async ValueTask ShowReconcilerWarning(string[] forbiddenPaths)
    {
        var targets = forbiddenPaths.Select(p => Directory.GetParent(p)!.FullName);
        string concatenatedTargets = string.Join("\r\n", targets);
        await _mainThreadScheduler.InvokeAsync(() =>
        {
            var forbiddenActionReconcileModal = new ForbiddenReconciledActionsWarningView
            {
                DataContext = new ForbiddenActionWarningDialogViewModel
                {
                    WarningBody = concatenatedTargets,
                }
            };
            // Show does not block, so several reconciler warnings can be open at the same time.
            forbiddenActionReconcileModal.Show();
        });
    }

    /// <summary>
    /// Only the first path in the batch picks the locker name, so a batch that spans lockers names
    /// just one of them.
    /// </summary>
    private async ValueTask ShowWarning(string[] x)
    {
        string lockerName = _syncRootPathProvider.GetLockerNameFromAbsolutePath(x.First());
        string warningMessage = string.Format(Translations.ForbiddenActionModalBody, lockerName);

        await _mainThreadScheduler.InvokeAsync(() =>
        {
            var forbiddenActionModal = new ForbiddenActionWarningDialogView
            {
                DataContext = new ForbiddenActionWarningDialogViewModel
                {
                    WarningBody = warningMessage,
                }
            };
            forbiddenActionModal.Show();
        });
    }
}
