/*
 * Splits a batch of jobs by type and applies them to the same tree in place: deletes first, then
 * renames, then uploads. Jobs of any other type are ignored.
 */
using EvriLix.Shared.Data;

namespace EvriLix.JobsModule;

internal class FileTreeModifier(
    IDeleteTreeModifier deleteTreeModifier,
    IRenameTreeModifier renameTreeModifier,
    IUploadTreeModifier uploadTreeModifier) : IFileTreeModifier
{
    public void ModifyTree(
        Dictionary<Guid, FileTreeNode> tree,
        IReadOnlyCollection<Job> jobs)
    {
        var deleteJobs = jobs
            .OfType<DeleteJob>()
            .ToArray();
        var renameJobs = jobs
            .OfType<RenameJob>()
            .ToArray();
        var uploadJobs = jobs
            .OfType<UploadJob>()
            .ToArray();
        // A group with no jobs is skipped, so its modifier never runs for it; for deletes, that
        // also skips the orphan check.
        if (deleteJobs.Any())
        {
            deleteTreeModifier.ApplyDeleteToTree(tree, deleteJobs);
        }

        if (renameJobs.Any())
        {
            renameTreeModifier.ApplyRenameToTree(tree, renameJobs);
        }

        if (uploadJobs.Any())
        {
            uploadTreeModifier.ApplyUploadToTree(tree, uploadJobs);
        }
    }
}
