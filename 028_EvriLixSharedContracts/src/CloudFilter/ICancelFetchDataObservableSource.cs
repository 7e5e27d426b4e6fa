/*
 * Exposes an R3 observable of strings that reports cancellation requests for fetch-data
 * operations.
 */
using R3;

namespace EvriLix.Shared.Contracts.CloudFilter;

public interface ICancelFetchDataObservableSource
{
    public Observable<string> CancellationRequestsObservable { get; }
}
