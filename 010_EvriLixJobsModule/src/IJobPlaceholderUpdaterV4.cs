/*
 * Declares async placeholder updates for UpdateJobV4 and UploadJobV4 jobs.
 */
#nullable enable

namespace EvriLix.JobsModule;

internal interface IJobPlaceholderUpdaterV4
{
	Task UpdatePlaceholder(UpdateJobV4 updateJob);
	Task UpdatePlaceholder(UploadJobV4 uploadJob);
}
