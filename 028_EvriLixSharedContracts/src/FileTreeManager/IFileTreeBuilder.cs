using EvriLix.Shared.Data;

namespace EvriLix.Shared.Contracts.FileTreeManager;

/// <summary>
/// Keys are node ids.
/// </summary>
public interface IFileTreeBuilder
{
    Task<IDictionary<Guid, FileTreeNode>> Build();
}
