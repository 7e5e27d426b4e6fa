/*
 * Contract for applying an array of delete jobs to a Guid-keyed file tree dictionary.
 */
using EvriLix.JobsModule.Models.Jobs;
using EvriLix.Shared.Data;
using EvriLix.Shared.Data.Models;

namespace EvriLix.JobsModule.Contracts;

internal interface IDeleteTreeModifier
{
    void ApplyDeleteToTree(Dictionary<Guid, FileTreeNode> tree, DeleteJob[] deleteJobs);
}
