/*
 * Turns Windows cloud-files callbacks, ralveria change notifications and file journal batches into
 * operation requests for one session. Subscribe wires each source to the IOperationRequestor once.
 * Most callbacks become a specific input that carries the callback data, so the requested
 * operation gives the answer later. Undelete and dehydrate callbacks are answered here instead. If
 * a callback body throws before dispatch, the callback is answered with the failure and the
 * exception is rethrown to the shared exception handler. Journal batches are counted in
 * PendingWork while they are classified.
 */
using Microsoft.Extensions.Logging;
using EvriLix.Shared;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Data;
using R3;

namespace EvriLix.SyncEngine;

/// <summary>
/// Per-session bridge: cfapi <see cref="ICallbacksSource"/> + <see cref="IFileJournalWatcher"/> +
/// ralveria change sources → operation requests.
/// </summary>
internal sealed class SyncEventBridge
{
    private readonly ICallbacksSource _callbacksSource;
    private readonly IFileJournalWatcher _journalWatcher;
    private readonly IRalveRiaChangesSource _ralveRiaChanges;
    private readonly JournalEventClassifier _journalClassifier;
    private readonly IPlaceholderHealer _placeholderHealer;
    private readonly IActivityLog _activityLog;
    private readonly IPathHashConverter _pathHashConverter;
    private readonly IOperationRequestor _requestor;
    private readonly PendingWork _pendingWork;
    private readonly IExceptionHandler<SyncEventBridge> _exceptionHandler;
    private readonly ILogger<SyncEventBridge> _logger;

    /// <summary>
    /// One token source is shared by every dehydrate eligibility check this bridge runs.
    /// </summary>
    private readonly CancellationTokenSource _dehydrateCts = new();

    /// <summary>
    /// Volatile, so the stream filters running on other threads read the latest value set through
    /// IsAcceptingEvents without a lock.
    /// </summary>
    private volatile bool _acceptingEvents;
    public bool IsAcceptingEvents { get => _acceptingEvents; set => _acceptingEvents = value; }

    public SyncEventBridge(ICallbacksSource callbacksSource,
                           IFileJournalWatcher journalWatcher,
                           IRalveRiaChangesSource ralveRiaChanges,
                           JournalEventClassifier journalClassifier,
                           IPlaceholderHealer placeholderHealer,
                           IActivityLog activityLog,
                           IPathHashConverter pathHashConverter,
                           IOperationRequestor requestor,
                           PendingWork pendingWork,
                           IExceptionHandler<SyncEventBridge> exceptionHandler,
                           ILogger<SyncEventBridge> logger)
    {
        _callbacksSource = callbacksSource;
        _journalWatcher  = journalWatcher;
        _ralveRiaChanges   = ralveRiaChanges;
        _journalClassifier = journalClassifier;
        _placeholderHealer = placeholderHealer;
        _activityLog     = activityLog;
        _pathHashConverter = pathHashConverter;
        _requestor       = requestor;
        _pendingWork     = pendingWork;
        _exceptionHandler = exceptionHandler;
        _logger          = logger;
    }

    /// <summary>
    /// Callback sources are not gated by IsAcceptingEvents, because the operating system keeps
    /// waiting until each callback gets an answer. Only the ralveria and journal streams are dropped
    /// while the flag is false.
    /// </summary>
    public void Subscribe()
    {
        _callbacksSource.DeleteSource
            .SubscribeHandled(data => AnswerIfBodyFails(data, () =>
            {
                // The delete flags are logged as their integer value.
                _activityLog.LogCallback(ActivityCallbackType.Delete, data.FileId, data.ProcessInfo?.ImagePath, (int)data.Parameters.Flags);

                // An undelete is acknowledged at once with success, and no delete operation is
                // requested for it.
                if (data.Parameters.Flags.HasFlag(DeleteCallbackParameters.DeleteFlags.IsUndelete))
                {
                    CallbackResponder.RespondToCallback(data, failure: null);
                    _logger.LogDebug("CB_ACK IS_UNDELETE for `{FileId}`", data.FileId);
                    return;
                }

                // Left unanswered here, so the DeleteCallbackInput operation gives the answer
                // through the callback data it carries.
                _requestor.RequestSpecificOperation(new DeleteCallbackInput
                {
                    FileId = data.FileId,
                    CallbackData = data,
                    ParentOperationId = null
                });
            }), _exceptionHandler);

        // Not wrapped in AnswerIfBodyFails, so a failure here reaches only the exception handler
        // and no callback answer is attempted.
        _callbacksSource.DeleteCompletionSource
            .SubscribeHandled(data =>
            {
                _activityLog.LogCallback(ActivityCallbackType.DeleteCompletion, data.FileId, data.ProcessInfo?.ImagePath);

                _requestor.RequestSpecificOperation(new DeleteCompletedCallbackInput
                {
                    FileId = data.FileId,
                    CallbackData = data
                });
            }, _exceptionHandler);

        // Only close completions flagged Deleted pass the filter, and they become the same
        // DeleteCompletedCallbackInput as a delete completion.
        _callbacksSource.CloseSource
            .Where(data => data.Parameters.Flags.HasFlag(CloseCompletionCallbackParameters.CloseCompletionFlags.Deleted))
            .SubscribeHandled(data =>
            {
                _activityLog.LogCallback(ActivityCallbackType.CloseCompletion, data.FileId, data.ProcessInfo?.ImagePath);

                _requestor.RequestSpecificOperation(new DeleteCompletedCallbackInput
                {
                    FileId = data.FileId,
                    CallbackData = data
                });
            }, _exceptionHandler);

        _callbacksSource.RenameSource
            .SubscribeHandled(data => AnswerIfBodyFails(data, () =>
            {
                // Both the current path and the requested target path are logged before the rename
                // operation is requested.
                _activityLog.LogRename(data.FileId, data.Path.ToString(), data.Parameters.TargetPath.ToString(), data.Parameters.Flags, data.ProcessInfo?.ImagePath);

                _requestor.RequestSpecificOperation(new RenameCallbackInput
                {
                    CallbackData = data,
                    ParentOperationId = null,
                    FileId = data.FileId
                });
            }), _exceptionHandler);

        _callbacksSource.RenameCompletionSource
            .SubscribeHandled(data =>
            {
                // In the completion data, SourcePath is the old location and Path the new one,
                // hence the argument order.
                _activityLog.LogRenameCompletion(data.FileId, data.Parameters.SourcePath.ToString(), data.Path.ToString(), data.ProcessInfo?.ImagePath);

                _requestor.RequestSpecificOperation(new RenameCompletedCallbackInput
                {
                    CallbackData = data,
                    ParentOperationId = null,
                    FileId = data.FileId
                });
            }, _exceptionHandler);

        // Hydration is left to CallbackHydrateInput, which answers the fetch; only a failure
        // before dispatch is answered here.
        _callbacksSource.FetchDataSource
            .SubscribeHandled(data => AnswerIfBodyFails(data, () =>
            {
                _activityLog.LogCallback(ActivityCallbackType.FetchData, data.FileId, data.ProcessInfo?.ImagePath);

                _requestor.RequestSpecificOperation(new CallbackHydrateInput
                {
                    FileId = data.FileId,
                    ParentOperationId = null,
                    CallbackData = data
                });
            }), _exceptionHandler);

        _callbacksSource.ValidateDataSource
            .SubscribeHandled(data => AnswerIfBodyFails(data, () =>
            {
                _activityLog.LogCallback(ActivityCallbackType.ValidateData, data.FileId, data.ProcessInfo?.ImagePath);

                // Validation is handed over the same way as fetch, with the callback data so the
                // operation can answer it.
                _requestor.RequestSpecificOperation(new ValidateDataInput
                {
                    FileId = data.FileId,
                    ParentOperationId = null,
                    CallbackData = data
                });
            }), _exceptionHandler);

        _callbacksSource.CancelFetchDataSubject
            .SubscribeHandled(data =>
            {
                // A cancelled fetch is logged only. No request is issued and nothing in progress
                // is stopped here. The path is hashed before logging.
                _activityLog.LogCallback(ActivityCallbackType.CancelFetchData, data.FileId, data.ProcessInfo?.ImagePath);
                _logger.LogInformation("Fetch cancelled by requesting process for `{Path}`, FileId={FileId}",
                    _pathHashConverter.GetHashedPath(data.Path), data.FileId);
            }, _exceptionHandler);

        // Sequential processing handles dehydrate callbacks one at a time in arrival order, and
        // cancelOnCompleted false keeps a running check alive if the source completes.
        _callbacksSource.DehydrateSubject
            .SelectAwait(async (data, ct) =>
            {
                _activityLog.LogCallback(ActivityCallbackType.Dehydrate, data.FileId, data.ProcessInfo?.ImagePath);

                await HandleDehydrateCallback(data).ConfigureAwait(false);

                // The stream value is not used, so Unit stands in for it and only the exception
                // handler is subscribed.
                return Unit.Default;
            }, AwaitOperation.Sequential, configureAwait: false, cancelOnCompleted: false).SubscribeHandled(_exceptionHandler);

        // Filtered by IsAcceptingEvents, so notifications that arrive while the flag is false are
        // dropped, not queued.
        _ralveRiaChanges.UpdatedItemObservable
            .Where(_ => IsAcceptingEvents)
            .SubscribeHandled(notification =>
            {
                _requestor.RequestSpecificOperation(new JournalChangeNotificationInput
                {
                    ParentOperationId = null,
                    JournalId = notification.ChangedJournal
                });
            }, _exceptionHandler);

        // Access changes map to the same JournalChangeNotificationInput as content updates, keyed
        // only by the changed journal.
        _ralveRiaChanges.AccessChangedObservable
            .Where(_ => IsAcceptingEvents)
            .SubscribeHandled(notification =>
            {
                _requestor.RequestSpecificOperation(new JournalChangeNotificationInput
                {
                    ParentOperationId = null,
                    JournalId = notification.ChangedJournal
                });
            }, _exceptionHandler);

        _journalWatcher.Changes
            .Where(_ => IsAcceptingEvents)
            .SubscribeHandled(batch =>
            {
                // The increment comes before classification and the decrement sits in finally, so
                // the PendingWork count stays balanced even when ProcessJournalBatch throws. The
                // exception still reaches the handler.
                _pendingWork.Increment();
                try
                {
                    // The classifier issues its own requests through the same requestor, so this
                    // bridge adds none for journal batches.
                    _journalClassifier.ProcessJournalBatch(batch, _requestor);
                }
                finally
                {
                    _pendingWork.Decrement();
                }
            }, _exceptionHandler);
    }

    /// <summary>
    /// Every path answers the dehydrate callback exactly once from here: success when
    /// CanDehydrateAsync returns true, failure when it returns false, and the caught exception when
    /// the check throws.
    /// </summary>
    private async ValueTask HandleDehydrateCallback(CallbackData data)
    {
        try
        {
            if (!await _placeholderHealer.CanDehydrateAsync(data.FileId, data.Identity, _dehydrateCts.Token).ConfigureAwait(false))
            {
                _logger.LogWarning("Skipped dehydration of `{File}`, FileId={FileId}", _pathHashConverter.GetHashedPath(data.Path), data.FileId);
                // The file stays hydrated, because a failure answer refuses the dehydration.
                CallbackResponder.RespondToCallback(data, failure: new InvalidOperationException("dehydration skipped: ralveria holds no live node for this file"));
            }
            else
            {
                CallbackResponder.RespondToCallback(data, failure: null);
            }
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Dehydration check failed for `{File}`, rejecting, FileId={FileId}", _pathHashConverter.GetHashedPath(data.Path), data.FileId);
            CallbackResponder.RespondToCallback(data, failure: ex);
        }
    }

    /// <summary>
    /// Runs a callback body. If it throws, the callback is answered with that exception and then
    /// rethrown with `throw;`, which keeps the stack trace for the exception handler. On success
    /// nothing is answered here.
    /// </summary>
    private void AnswerIfBodyFails(CallbackData data, Action body)
    {
        try
        {
            body();
        }
        catch (Exception ex)
        {
            TryAnswerCallback(data, ex, "subscription failed before dispatch");
            throw;
        }
    }

    /// <summary>
    /// Errors from answering are logged and swallowed, so the rethrow in AnswerIfBodyFails still
    /// carries the body's exception and not this one.
    /// </summary>
    private void TryAnswerCallback(CallbackData data, Exception failure, string reason)
    {
        try
        {
            CallbackResponder.RespondToCallback(data, failure: failure);
            // Logged only after the answer call returns, so the NAK entry means the answer was
            // sent.
            _logger.LogWarning("CB_NAK for `{FileId}`: {Reason}", data.FileId, reason);
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Could not answer the callback for `{FileId}`", data.FileId);
        }
    }
}
