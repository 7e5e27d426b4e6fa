/*
 * Builds a file tree asynchronously as a dictionary of nodes keyed by Guid.
 */
using EvriLix.Shared.Data;

namespace EvriLix.Shared.Contracts;

public interface IFileTreeBuilder
{
    Task<IDictionary<Guid, FileTreeNode>> Build();
}
