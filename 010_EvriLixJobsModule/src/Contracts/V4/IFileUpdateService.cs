/*
 * Runs a prepared update job against a caller-supplied file handle.
 */
using Microsoft.Win32.SafeHandles;
using EvriLix.JobsModule.Models.Jobs.V4;

namespace EvriLix.JobsModule.Contracts.V4;

internal interface IFileUpdateService
{
    Task Update(UpdateJobV4 updateJob, SafeFileHandle fileHandle);
}
