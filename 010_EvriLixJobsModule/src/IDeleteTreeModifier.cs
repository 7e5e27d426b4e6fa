/*
 * Declares a step that applies delete jobs to a node tree keyed by id.
 */
using EvriLix.Shared.Data;

#nullable enable

namespace EvriLix.JobsModule;

internal interface IDeleteTreeModifier
{
	void ApplyDeleteToTree(Dictionary<Guid, FileTreeNode> tree, DeleteJob[] deleteJobs);
}
