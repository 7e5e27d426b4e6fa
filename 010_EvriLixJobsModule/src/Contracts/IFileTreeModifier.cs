/*
 * Contract for applying a read-only collection of jobs to a Guid-keyed file tree dictionary.
 */
using EvriLix.JobsModule.Models.Jobs;
using EvriLix.Shared.Data;
using EvriLix.Shared.Data.Models;

namespace EvriLix.JobsModule.Contracts;

internal interface IFileTreeModifier
{
    void ModifyTree(Dictionary<Guid, FileTreeNode> tree, IReadOnlyCollection<Job> jobs);
}
