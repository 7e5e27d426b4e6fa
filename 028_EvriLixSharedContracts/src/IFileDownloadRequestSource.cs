/*
 * Publishes file download operation requests as an observable stream.
 */
using EvriLix.Shared.Data;
using R3;

namespace EvriLix.Shared.Contracts;
public interface IFileDownloadRequestSource
{
    Observable<FileDownloadOperationRequest> DownloadOperationRequestObservable { get; }
}
