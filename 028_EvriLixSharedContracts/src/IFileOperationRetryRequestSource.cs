/*
 * Exposes a stream of file operation request batches for retrying.
 */
using EvriLix.Shared.Data;
using R3;

namespace EvriLix.Shared.Contracts;

public interface IFileOperationRetryRequestSource
{
    Observable<FileOperationRequest[]> FileOperationRequestsObservable { get; }
}
