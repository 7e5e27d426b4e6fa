/*
 * Declares async preparation of an upload job from an add-node request and an open file handle,
 * returning either the job or an exception.
 */
using Microsoft.Win32.SafeHandles;
using OneOf;
using EvriLix.Shared.Data;

#nullable enable

namespace EvriLix.JobsModule;

internal interface IFileUploadPrepareService
{
	Task<OneOf<UploadJobV4, Exception>> PrepareUploadJob(AddNodeRequest request, SafeFileHandle fileHandle, CancellationToken ct);
}
