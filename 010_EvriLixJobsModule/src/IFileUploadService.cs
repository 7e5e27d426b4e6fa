/*
 * Declares async upload of an UploadJobV4 through an open file handle.
 */
using Microsoft.Win32.SafeHandles;

#nullable enable

namespace EvriLix.JobsModule;

internal interface IFileUploadService
{
	Task Upload(UploadJobV4 uploadJob, SafeFileHandle handle);
}
