/*
 * Declares async execution of an UpdateJobV4 using an open file handle.
 */
using Microsoft.Win32.SafeHandles;

#nullable enable

namespace EvriLix.JobsModule;

internal interface IFileUpdateService
{
	Task Update(UpdateJobV4 updateJob, SafeFileHandle fileHandle);
}
