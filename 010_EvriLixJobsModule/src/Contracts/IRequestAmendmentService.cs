/*
 * Exposes an R3 observable that emits arrays of file operation requests.
 */
using EvriLix.Shared.Data;
using R3;

namespace EvriLix.JobsModule.Contracts;

internal interface IRequestAmendmentService
{
    Observable<FileOperationRequest[]> FileOperationRequestsObservable { get; }
}
