/*
 * Publishes cloud filter callbacks as R3 observables, one per callback kind. Cancel-fetch,
 * dehydrate, open and delete-completion carry only the bare CallbackData, and the others carry
 * typed parameters.
 */
using EvriLix.Shared.Data;

using R3;

namespace EvriLix.Shared.Contracts;

public interface ICallbacksSource
{
    Observable<CallbackData<FetchDataCallbackParameters>> FetchDataSource { get; }

    Observable<CallbackData> CancelFetchDataSubject { get; }

    Observable<CallbackData> DehydrateSubject { get; }

    Observable<CallbackData> OpenSource { get; }

    Observable<CallbackData<CloseCompletionCallbackParameters>> CloseSource { get; }

    Observable<CallbackData<DeleteCallbackParameters>> DeleteSource { get; }

    Observable<CallbackData> DeleteCompletionSource { get; }

    /// <summary>
    /// Renames have two streams: one for the rename request and one for its completion.
    /// </summary>
    Observable<CallbackData<RenameCallbackParameters>> RenameSource { get; }

    Observable<CallbackData<RenameCompletionCallbackParameters>> RenameCompletionSource { get; }

    Observable<CallbackData<ValidateDataCallbackParameters>> ValidateDataSource { get; }
}
