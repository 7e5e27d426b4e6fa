/*
 * Declares checks over a node tree keyed by id: one for orphan nodes, and two overloads that check
 * the tree against general jobs or upload jobs.
 */
using EvriLix.Shared.Data;

namespace EvriLix.JobsModule;

public interface IFileTreeIntegrityService
{
	void EnsureNoOrphanNodes(Dictionary<Guid, FileTreeNode> tree);
	void EnsureTreeIntegrity(Dictionary<Guid, FileTreeNode> tree, Job[] jobs);
	void EnsureTreeIntegrity(Dictionary<Guid, FileTreeNode> tree, UploadJob[] jobs);
}
