/*
 * Removes the nodes named by delete jobs from an in-memory file tree keyed by node id, then asks
 * the integrity service to check the tree for orphan nodes. Each job is handled on its own, so a
 * missing node or a thrown error affects only that job.
 */
using Microsoft.Extensions.Logging;

using EvriLix.Shared.Contracts;
using EvriLix.Shared.Data;


namespace EvriLix.JobsModule;

internal class DeleteTreeModifier(
    ILogger<DeleteTreeModifier> logger,
    IExceptionHandler<DeleteTreeModifier> exceptionHandler,
    IFileTreeIntegrityService fileTreeIntegrityService)
    : IDeleteTreeModifier
{
    public void ApplyDeleteToTree(
        Dictionary<Guid, FileTreeNode> tree,
        DeleteJob[] deleteJobs)
    {
        foreach (var deleteJob in deleteJobs)
        {
            try
            {
                if (!tree.TryGetValue(deleteJob.FileId, out var node))
                {
                    logger.LogWarning("File with `{FileId}` was not found in the file tree when trying to remove it.",
                        deleteJob.FileId);
                    continue;
                }
                logger.LogDebug("Removing `{NodePath}` from the file tree.", node.Path);
                tree.Remove(node.Id);
            }
            catch (Exception e)
            {
                exceptionHandler.HandleAsError(e, "Failed to update the file tree for the delete job.");
                // Recording the error on the job instead of rethrowing lets the loop go on with
                // the remaining jobs and the orphan check still run.
                deleteJob.Failure = e;
            }
        }
        
        fileTreeIntegrityService.EnsureNoOrphanNodes(tree);
    }
}
