/*
 * Declares a step that applies rename jobs to a node tree keyed by id.
 */
using EvriLix.Shared.Data;

#nullable enable

namespace EvriLix.JobsModule;

internal interface IRenameTreeModifier
{
	void ApplyRenameToTree(Dictionary<Guid, FileTreeNode> tree, RenameJob[] renameJobs);
}
