/*
 * Declares an observable that emits arrays of file operation requests.
 */
using EvriLix.Shared.Data;
using R3;

#nullable enable

namespace EvriLix.JobsModule;

internal interface IRequestAmendmentService
{
	Observable<FileOperationRequest[]> FileOperationRequestsObservable { get; }
}
