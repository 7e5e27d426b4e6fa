/*
 * Overloads let one updater handle rename and upload jobs synchronously.
 */
using EvriLix.JobsModule.Models.Jobs;

namespace EvriLix.JobsModule.Contracts;

internal interface IJobPlaceholderUpdater
{
    void UpdatePlaceholder(RenameJob job);
    void UpdatePlaceholder(UploadJob job);
}
