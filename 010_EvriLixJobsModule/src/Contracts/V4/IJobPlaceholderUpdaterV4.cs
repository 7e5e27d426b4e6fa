/*
 * Updates placeholders for V4 update and upload jobs, and unlike IJobPlaceholderUpdater these
 * overloads return Task.
 */
using EvriLix.JobsModule.Models.Jobs.V4;

namespace EvriLix.JobsModule.Contracts.V4;

internal interface IJobPlaceholderUpdaterV4
{
    Task UpdatePlaceholder(UpdateJobV4 updateJob);
    Task UpdatePlaceholder(UploadJobV4 uploadJob);
}
