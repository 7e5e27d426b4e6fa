/*
 * Applies upload jobs to a tree keyed by Guid. The method returns nothing, so changes land in the
 * passed dictionary.
 */
using EvriLix.JobsModule.Models.Jobs;
using EvriLix.Shared.Data;
using EvriLix.Shared.Data.Models;

namespace EvriLix.JobsModule.Contracts;

internal interface IUploadTreeModifier
{
    void ApplyUploadToTree(
        Dictionary<Guid, FileTreeNode> tree,
        UploadJob[] uploadJobs);
}
