/*
 * Builds a file structure item from a path, optionally given an index item type and a root path.
 */
using EvriLix.Data.FileIndex;

namespace EvriLix.FileSystem.Shared.Structure;

public interface IFileStructureItemFactory
{
    FileStructureItem Create(string path, string rootPath);

    FileStructureItem Create(string path, IndexItemType itemType, string rootPath);

    FileStructureItem Create(string path);

    FileStructureItem Create(string path, IndexItemType itemType);
}
