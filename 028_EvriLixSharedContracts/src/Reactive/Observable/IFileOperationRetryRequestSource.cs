/*
 * Streams batches of FileOperationRequest, one whole array per emission, through R3.
 */
using EvriLix.Shared.Data;
using R3;

namespace EvriLix.Shared.Contracts.Reactive.Observable;

public interface IFileOperationRetryRequestSource
{
    Observable<FileOperationRequest[]> FileOperationRequestsObservable { get; }
}
