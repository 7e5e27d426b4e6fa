/*
 * Exposes ten R3 observable streams of callback data, one per callback kind. The fetch-data,
 * delete, rename, rename-completion and validate-data streams carry a typed parameter payload
 * inside CallbackData, while the other five carry plain CallbackData.
 */
using EvriLix.Shared.Data;
using R3;

namespace EvriLix.Shared.Contracts.Reactive.Observable;

public interface ICallbacksSource
{
    Observable<CallbackData<FetchDataCallbackParameters>> FetchDataSource { get; }

    /// <summary>
    /// Despite the Subject name, this is typed as Observable, so callers holding this interface can
    /// only subscribe.
    /// </summary>
    Observable<CallbackData> CancelFetchDataSubject { get; }

    Observable<CallbackData> DehydrateSubject { get; }

    Observable<CallbackData> OpenSource { get; }

    Observable<CallbackData> CloseSource { get; }

    Observable<CallbackData<DeleteCallbackParameters>> DeleteSource { get; }

    Observable<CallbackData> DeleteCompletionSource { get; }

    Observable<CallbackData<RenameCallbackParameters>> RenameSource { get; }

    Observable<CallbackData<RenameCompletionCallbackParameters>> RenameCompletionSource { get; }

    Observable<CallbackData<ValidateDataCallbackParameters>> ValidateDataSource { get; }
}
