/*
 * Declares a step that changes a node tree keyed by id according to a read-only collection of
 * jobs.
 */
using EvriLix.Shared.Data;

#nullable enable

namespace EvriLix.JobsModule;

internal interface IFileTreeModifier
{
	void ModifyTree(Dictionary<Guid, FileTreeNode> tree, IReadOnlyCollection<Job> jobs);
}
