/*
 * Publishes fetch-data cancellation requests as a stream of strings.
 */
using R3;

namespace EvriLix.Shared.Contracts;

public interface ICancelFetchDataObservableSource
{
    Observable<string> CancellationRequestsObservable { get; }
}
