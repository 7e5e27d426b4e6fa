/*
 * Supplies image sources for explorer items: an icon for each item, empty and filled folder icons,
 * and icons chosen by file path.
 */
using System.Windows.Media;
using EvriLix.FileSystem.Shared.Structure;

namespace EvriLix.FileExplorer.Services;

public interface IFileTypeIconsService
{
  ImageSource GetIcon(FileStructureItem item);
  ImageSource GetEmptyFolderIcon();
  ImageSource GetFilledFolderIcon();
  ImageSource GetFileTypeIcon(string filePath);
}
