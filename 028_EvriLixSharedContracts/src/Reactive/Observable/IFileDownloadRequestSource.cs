/*
 * Streams FileDownloadOperationRequest values to subscribers through a single R3 observable.
 */
using EvriLix.Shared.Data;
using R3;

namespace EvriLix.Shared.Contracts.Reactive.Observable;

public interface IFileDownloadRequestSource
{
    Observable<FileDownloadOperationRequest> DownloadOperationRequestObservable { get; }
}
