/*
 * Builds an UploadJobV4 from an add request and a caller-supplied file handle. Failure comes back
 * as an Exception inside the OneOf.
 */
using Microsoft.Win32.SafeHandles;
using OneOf;
using EvriLix.JobsModule.Models.Jobs.V4;
using EvriLix.Shared.Data;

namespace EvriLix.JobsModule.Contracts.V4;

internal interface IFileUploadPrepareService
{
    Task<OneOf<UploadJobV4, Exception>> PrepareUploadJob(AddNodeRequest request, SafeFileHandle fileHandle, CancellationToken ct);
}
