/*
 * Declares async preparation of an update job from a request and an open file handle, returning
 * either the job or an exception.
 */
using Microsoft.Win32.SafeHandles;
using EvriLix.Shared.Data;
using OneOf;

#nullable enable

namespace EvriLix.JobsModule;

internal interface IFileUpdatePrepareService
{
	Task<OneOf<UpdateJobV4, Exception>> PrepareUpdateJob(UpdateNodeRequest request, SafeFileHandle fileHandle, CancellationToken ct);
}
