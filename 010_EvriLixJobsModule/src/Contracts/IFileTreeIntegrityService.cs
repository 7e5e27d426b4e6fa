using EvriLix.JobsModule.Models.Jobs;
using EvriLix.Shared.Data;
using EvriLix.Shared.Data.Models;

namespace EvriLix.JobsModule.Contracts;

/// <summary>
/// Keeps the file tree keyed by node id consistent after jobs run; the tree is changed in place.
/// </summary>
public interface IFileTreeIntegrityService
{
    /// <summary>
    /// Ensures that no node in the file tree is orphaned
    /// </summary>
    /// <param name="tree">The file tree to check for orphaned nodes</param>
    void EnsureNoOrphanNodes(Dictionary<Guid, FileTreeNode> tree);

    /// <summary>
    /// Ensures the file tree integrity after executing jobs.
    /// This is a high-level method that coordinates the tree modification and integrity checking based on job types
    /// </summary>
    /// <param name="tree">The file tree to modify and check</param>
    /// <param name="jobs">The jobs to process</param>
    void EnsureTreeIntegrity(Dictionary<Guid, FileTreeNode> tree, Job[] jobs);

    /// <summary>
    /// Ensures the file tree integrity after executing upload jobs.
    /// This is a high-level method that coordinates the tree modification and integrity checking based on upload jobs
    /// </summary>
    /// <param name="tree">The file tree to modify and check</param>
    /// <param name="jobs">The upload jobs to process</param>
    void EnsureTreeIntegrity(Dictionary<Guid, FileTreeNode> tree, UploadJob[] jobs);
}
