/*
 * Builds explorer item view models from index file entries relative to a root path, in a normal or
 * a read-only form.
 */
using EvriLix.Data.FileIndex;
using EvriLix.FileExplorer.ViewModels;

namespace EvriLix.Services.LockerContents.Factory;

public interface IFileExplorerItemFactory
{
  FileExplorerItem CreateItem(IndexFile indexFile, string rootPath);

  FileExplorerItem CreateReadOnlyItem(IndexFile indexFile, string rootPath);
}
