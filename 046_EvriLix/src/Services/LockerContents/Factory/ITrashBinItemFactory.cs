/*
 * Builds explorer items for the trash bin from index file entries and a root path.
 */
using EvriLix.Data.FileIndex;
using EvriLix.FileExplorer.ViewModels;

namespace EvriLix.Services.LockerContents.Factory;

public interface ITrashBinItemFactory
{
  FileExplorerItem CreateItem(IndexFile indexFile, string rootPath);
}
