using System.Collections.Concurrent;
using System.Linq;
using System.Windows;
using EvriLix.Shared;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Data;

namespace EvriLix.UI;

/// <summary>
///     Service main responsibility is to listen to aggregation results, send inspection requests to all known IRootModificationHandler-s and process their results to show few of modals synchronously in FIFO order.
///     Available IRootModificationHandler should encapsulate specific conditions check of single aggregation result. It also defines the exact modal window to process further.
///     To ensure no two same modals will appear simultaneously, service stores each processed window till it is not closed.
/// </summary>
internal sealed class RootModificationWarningService {
    private readonly IMainThreadScheduler _mainThreadScheduler;
    private readonly IRootModificationHandler[] _handlers;
    private Window? _openedModal;
    private readonly ConcurrentQueue<Window> _modalsQueue = new();

    public RootModificationWarningService(
        IExceptionHandler<RootModificationWarningService> exceptionHandler,
        IFileAggregationResultSource aggregationSource,
        IMainThreadScheduler mainThreadScheduler,
        IRootModificationHandler[] handlers
    ) {
        _mainThreadScheduler = mainThreadScheduler;
        // Handler order decides the order windows are enqueued, and so the order they are shown.
        _handlers = handlers.OrderBy(h => h.OrderNo).ToArray();

        aggregationSource
            .FileAggregationResultObservable
            .SelectAwait((f, ct) => InspectOperations(f))
            .SubscribeHandled(_ => { }, exceptionHandler);
    }

    private async ValueTask InspectOperations(FileAggregationResult aggregationResult) {
        var handlersToPostpone = _handlers.Where(
                                               h => {
                                                   if (!h.CanHandle(aggregationResult)) {
                                                       return false;
                                                   }

                                                   // Skips a handler whose window type is already open
                                                   // or queued, so duplicate dialogs never stack up.
                                                   return !(_openedModal != null && h.DoesWindowMatch(_openedModal)) && !_modalsQueue.Any(m => h.DoesWindowMatch(m));
                                               }
                                           );

        foreach (var handler in handlersToPostpone) {
            // Windows are awaited one by one to keep handler order in the FIFO queue.
            _modalsQueue.Enqueue(await handler.GetWindow(aggregationResult));
        }

        await ShowWarnings();
    }

    private async Task ShowWarnings() {
        // Only one modal is shown at a time; the next one is dequeued from the Closed handler.
        if (_openedModal != null) {
            return;
        }

        if (!_modalsQueue.TryDequeue(out var modalToShow)) {
            return;
        }

        // The handler is attached before Show so a close right away still moves on to the next
        // window.
        modalToShow.Closed += async (o, e) => {
                                  _openedModal = null;
                                  await ShowWarnings();
                              };
        await _mainThreadScheduler.InvokeAsync(() => {
                                                   modalToShow.Show();
                                                   _openedModal = modalToShow;
                                               });
    }
}
