/*
 * Builds a file tree asynchronously and returns its nodes keyed by Guid.
 */
using EvriLix.Shared.Data;
using EvriLix.Shared.Data.Models;

namespace EvriLix.Shared.Contracts.FileTreeManager;

public interface IFileTreeBuilder
{
    Task<IDictionary<Guid, FileTreeNode>> Build();
}
