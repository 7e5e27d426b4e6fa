/*
 * Builds an UpdateJobV4 from a request and a caller-supplied file handle. Failure comes back as an
 * Exception inside the OneOf. IFileUpdateService.Update takes the same handle type.
 */
using Microsoft.Win32.SafeHandles;
using EvriLix.JobsModule.Models.Jobs.V4;
using EvriLix.Shared.Data;
using OneOf;

namespace EvriLix.JobsModule.Contracts.V4;

internal interface IFileUpdatePrepareService
{
    Task<OneOf<UpdateJobV4, Exception>> PrepareUpdateJob(UpdateNodeRequest request, SafeFileHandle fileHandle, CancellationToken ct);
}
