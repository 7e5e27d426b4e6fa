/*
 * Applies rename jobs to a tree keyed by Guid. The method returns nothing, so changes land in the
 * passed dictionary.
 */
using EvriLix.JobsModule.Models.Jobs;
using EvriLix.Shared.Data;
using EvriLix.Shared.Data.Models;

namespace EvriLix.JobsModule.Contracts;

internal interface IRenameTreeModifier
{
    void ApplyRenameToTree(
        Dictionary<Guid, FileTreeNode> tree,
        RenameJob[] renameJobs);
}
