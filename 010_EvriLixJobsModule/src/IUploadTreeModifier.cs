/*
 * Declares a step that applies upload jobs to a node tree keyed by id.
 */
using EvriLix.Shared.Data;

#nullable enable

namespace EvriLix.JobsModule;

internal interface IUploadTreeModifier
{
	void ApplyUploadToTree(Dictionary<Guid, FileTreeNode> tree, UploadJob[] uploadJobs);
}
