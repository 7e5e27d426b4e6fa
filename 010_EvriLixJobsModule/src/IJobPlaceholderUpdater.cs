/*
 * Declares synchronous placeholder updates for rename jobs and upload jobs.
 */
#nullable enable

namespace EvriLix.JobsModule;

internal interface IJobPlaceholderUpdater
{
	void UpdatePlaceholder(RenameJob job);
	void UpdatePlaceholder(UploadJob job);
}
