/*
 * Filters another callback source so that, while the journal reports it is locked, data callbacks
 * are answered here and dropped instead of being passed on. Open and close streams pass straight
 * through. The other streams go through HandleLocked, which runs once for each emitted callback.
 * It returns true to forward a callback and false once it has already been answered. Each property
 * access builds a new filtered observable over the inner stream.
 */
using Microsoft.Extensions.Logging;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Contracts.Reactive.Observable;
using EvriLix.Shared.Contracts.V4;
using EvriLix.Shared.Data.Enums.CloudFilter;
using EvriLix.Shared.Data;
using EvriLix.Shared;
using R3;
using ICallbacksSource = EvriLix.Shared.Contracts.ICallbacksSource;
using IRalveRiaJournalInfo = EvriLix.Shared.Contracts.IRalveRiaJournalInfo;

namespace EvriLix.CloudFilter.CallbackHandlers;

public class CallbackLockGuard(
    ICallbacksSource inner,
    IRalveRiaJournalInfo journalInfo,
    IRuntimeInformation runtimeInformation,
    ILogger<CallbackLockGuard> logger) : ICallbacksSource, EvriLix.Shared.Contracts.Reactive.Observable.ICallbacksSource
{
    /// <summary>
    /// Where is lazy: HandleLocked runs for each callback as it arrives, so a change in the lock
    /// state takes effect on the next callback without resubscribing.
    /// </summary>
    public Observable<CallbackData<FetchDataCallbackParameters>> FetchDataSource =>
        inner.FetchDataSource.Where(HandleLocked);

    public Observable<CallbackData> CancelFetchDataSubject =>
        inner.CancelFetchDataSubject.Where(HandleLocked);

    public Observable<CallbackData> DehydrateSubject =>
        inner.DehydrateSubject.Where(HandleLocked);

    public Observable<CallbackData> OpenSource =>
        inner.OpenSource;

    public Observable<CallbackData<CloseCompletionCallbackParameters>> CloseSource =>
        inner.CloseSource;

    /// <summary>
    /// The explicit interface implementation upcasts each generic close callback to the base
    /// CallbackData, so the same inner stream also satisfies the non-generic contract.
    /// </summary>
    Observable<CallbackData> EvriLix.Shared.Contracts.Reactive.Observable.ICallbacksSource.CloseSource =>
        inner.CloseSource.Select(callback => (CallbackData)callback);

    public Observable<CallbackData<DeleteCallbackParameters>> DeleteSource =>
        inner.DeleteSource.Where(HandleLocked);

    public Observable<CallbackData> DeleteCompletionSource =>
        inner.DeleteCompletionSource.Where(HandleLocked);

    public Observable<CallbackData<RenameCallbackParameters>> RenameSource =>
        inner.RenameSource.Where(HandleLocked);

    public Observable<CallbackData<RenameCompletionCallbackParameters>> RenameCompletionSource =>
        inner.RenameCompletionSource.Where(HandleLocked);

    public Observable<CallbackData<ValidateDataCallbackParameters>> ValidateDataSource =>
        inner.ValidateDataSource.Where(HandleLocked);

    /// <summary>
    /// Returning true keeps the callback in the stream for downstream handlers. Returning false
    /// means it was already answered here, or that answering failed, and it must not be handled
    /// again.
    /// </summary>
    private bool HandleLocked(CallbackData data)
    {
        try
        {
            // When unlocked, every callback is forwarded and nothing is sent from here.
            if (journalInfo.IsUnlocked)
            {
                return true;
            }

            // Only these five callback types are intercepted while locked. Any other type reaching
            // this filter falls to default and is forwarded even when locked.
            switch (data.CallbackType)
            {
                case CallbackType.CancelFetchData:
                case CallbackType.Dehydrate:
                case CallbackType.FetchData:
                case CallbackType.Delete:
                case CallbackType.ValidateData:
                        break;
                default:
                    return true;
            }

            // Under a debug runtime, the reply carries a null exception instead of
            // UserKeyPairLockedException and passes no sync status.
            if (runtimeInformation.IsDebug())
            {
                // Fetch replies echo the requested offset and length, with a zero pointer where
                // data would go.
                if (data is CallbackData<FetchDataCallbackParameters> fetchDataCallbackData)
                {
                    CallbackResponder.RespondToFetchCallback(
                        fetchDataCallbackData,
                        fetchDataCallbackData.Parameters.RequiredFileOffset,
                        IntPtr.Zero,
                        fetchDataCallbackData.Parameters.RequiredLength,
                        null);
                }
                else
                {
                    CallbackResponder.RespondToCallback(data, null);
                }

                return false;
            }

            // Otherwise the callback is failed with UserKeyPairLockedException and the placeholder
            // is reported as InSync.
            if (data is CallbackData<FetchDataCallbackParameters> dataCallbackData)
            {
                CallbackResponder.RespondToFetchCallback(
                    dataCallbackData,
                    dataCallbackData.Parameters.RequiredFileOffset,
                    IntPtr.Zero,
                    dataCallbackData.Parameters.RequiredLength,
                    new UserKeyPairLockedException(),
                    SyncStatus.InSync);
            }
            else
            {
                CallbackResponder.RespondToCallback(data, new UserKeyPairLockedException(), SyncStatus.InSync);
            }
        }
        catch (Exception e)
        {
            // A failure while replying is only logged. Execution falls through to return false, so
            // the callback is still kept from downstream handlers.
            logger.LogError(e, "Failed handling locked state for callback");
        }

        return false;
    }
}
