/*
 * Uploads a prepared UploadJobV4 using a caller-supplied file handle.
 */
using EvriLix.JobsModule.Models.Jobs.V4;
using Microsoft.Win32.SafeHandles;

namespace EvriLix.JobsModule.Contracts.V4;

internal interface IFileUploadService
{
    Task Upload(UploadJobV4 uploadJob, SafeFileHandle handle);
}
