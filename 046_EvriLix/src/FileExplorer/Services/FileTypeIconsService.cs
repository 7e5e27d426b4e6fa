/*
 * Picks the icon image shown for a file-structure item. Containers get one of two large folder
 * icons, depending on whether a Folder reports child items, and other items get an icon looked up
 * from their path. Each folder icon is resolved once, on first request, and then reused.
 */
using System;
using System.IO;
using System.Windows.Media;
using EvriLix.FileSystem.Shared.Icons;
using EvriLix.FileSystem.Shared.Icons.Enums;
using EvriLix.FileSystem.Shared.Structure;
using EvriLix.SystemBase.Utils;

namespace EvriLix.FileExplorer.Services
{
    [AppScope(Scope.UI, toReset: true, priority: AppUsing.High)]
    public class FileTypeIconsService : IFileTypeIconsService
    {
        /// <summary>
        /// Lazy defers the IconManager call until a folder icon is first needed, and later calls
        /// return the same image instance.
        /// </summary>
        private readonly Lazy<ImageSource> _emptyFolderIcon = new Lazy<ImageSource>(() => 
            IconManager.ResolveFolderIcon(IconSize.Large, false));

        private readonly Lazy<ImageSource> _filledFolderIcon = new Lazy<ImageSource>(() =>
            IconManager.ResolveFolderIcon(IconSize.Large, true));

        public ImageSource GetIcon(FileStructureItem item)
        {
            if (item.IsContainer)
            {
                // A container that is not a Folder gets no children check, so it always receives
                // the empty-folder icon.
                return item is Folder folder && folder.AnyChildrenItems()
                    ? GetFilledFolderIcon()
                    : GetEmptyFolderIcon();
            }

            return GetFileTypeIcon(item.Path);
        }

        public ImageSource GetEmptyFolderIcon()
        {
            return _emptyFolderIcon.Value;
        }

        public ImageSource GetFilledFolderIcon()
        {
            return _filledFolderIcon.Value;
        }

        public ImageSource GetFileTypeIcon(string filePath)
        {
            // Blank or whitespace paths skip the lookup. A null result from GetFileIcon also falls
            // back to the default icon.
            return string.IsNullOrWhiteSpace(filePath)
                ? IconManager.GetDefaultFileInfo()
                : IconManager.GetFileIcon(filePath, true, true)
                  ?? IconManager.GetDefaultFileInfo();
        }
    }
}
