/*
 * Turns each file aggregation result into warning windows and shows them one after another.
 * Handlers are sorted by order number, and each one whose CanHandle accepts the result adds a
 * window to a queue. A handler is skipped if a window of its type is already open or queued. The
 * window on screen is tracked in a field, and closing it opens the next queued window.
 */
using System.Collections.Concurrent;
using System.Windows;

using EvriLix.Shared.Contracts.Reactive;
using EvriLix.Shared.Contracts.Reactive.Observable;
using EvriLix.Shared;
using EvriLix.UI.Contracts;

namespace EvriLix.UI.Services.ForbiddenActions;

internal sealed class RootModificationWarningService
{
    private readonly IMainThreadScheduler _mainThreadScheduler;
    private readonly IRootModificationHandler[] _handlers;
    private Window? _openedModal;
    private readonly ConcurrentQueue<Window> _modalsQueue = [];

    public RootModificationWarningService(
        Shared.Contracts.Exceptions.IExceptionHandler<RootModificationWarningService> exceptionHandler,
        IFileAggregationResultSource aggregationSource,
        IMainThreadScheduler mainThreadScheduler,
        IRootModificationHandler[] handlers)
    {
        _mainThreadScheduler = mainThreadScheduler;
        // Lower numbers come first, so with the handlers here a huge-upload warning is queued and
        // shown before a files-in-root warning.
        _handlers = handlers.OrderBy(h => h.OrderNo).ToArray();

        aggregationSource.FileAggregationResultObservable
            .SelectAwait(async (f, _) => await InspectOperations(f))
            .SubscribeHandled(exceptionHandler);
    }

    private async ValueTask InspectOperations(Shared.Data.Models.FileSystem.FileAggregationResult aggregationResult)
    {
        // Evaluated lazily in the foreach, so each handler's duplicate check sees windows already
        // queued by earlier handlers for this result.
        IEnumerable<IRootModificationHandler> matchedHandlers = _handlers
            .Where(h =>
                h.CanHandle(aggregationResult)
                && (
                    _openedModal is null
                    || !h.DoesWindowMatch(_openedModal)
                )
                && !_modalsQueue.Any(m => h.DoesWindowMatch(m))
            );

        foreach (IRootModificationHandler handler in matchedHandlers)
        {
            _modalsQueue.Enqueue(await handler.GetWindow(aggregationResult));
        }

        await ShowWarnings();
    }

    // Should be a single reader
    private async Task ShowWarnings()
    {
        if (_openedModal is not null)
        {
            return;
        }

        if (!_modalsQueue.TryDequeue(out Window? modalToShow))
        {
            return;
        }

        // The Closed handler is attached before Show, so closing a window clears the open slot and
        // pulls the next one from the queue.
        modalToShow.Closed += async (o, e) =>
        {
            _openedModal = null;
            await ShowWarnings();
        };

        await _mainThreadScheduler.InvokeAsync(() =>
        {
            modalToShow.Show();
            // The field is set only after Show returns on the main thread.
            _openedModal = modalToShow;
        });
    }
}
