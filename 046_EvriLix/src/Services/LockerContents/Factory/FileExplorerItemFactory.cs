/*
 * Builds explorer view-model items from file-index records. The record's relative path is joined
 * to the root path to create a file-structure item, and an item without a parent is rebuilt as a
 * File or Folder under a Folder for its directory that has no parent of its own. The display name
 * is chosen by RegistryService.ExtensionsOn and shortened in the middle in every view mode except
 * List. The result is the private FileIndexExplorerItem, which copies size, date, sync data and
 * cloud id from the record. It resolves its icon only when asked, trying the record's embedded
 * icon bytes first and then the type icon service.
 */
using EvriLix.Core.Contracts;
using EvriLix.Core.Extensions;
using EvriLix.Core.Registry;
using EvriLix.Core.Settings;
using EvriLix.Data.Client.Models;
using EvriLix.Data.Enums;
using EvriLix.Data.FileIndex;
using EvriLix.FileExplorer.Helpers;
using EvriLix.FileExplorer.Services;
using EvriLix.FileExplorer.ViewModels;
using EvriLix.FileSystem.Shared.Icons;
using EvriLix.FileSystem.Shared.Structure;
using EvriLix.SystemBase.Utils;
using System;
using System.Windows.Media;
using SysIO = EvriLix.SystemBase.IO;
using File = EvriLix.FileSystem.Shared.Structure.File;

namespace EvriLix.Services.LockerContents.Factory
{
    [AppScope(Scope.Instance, true)]
    public class FileExplorerItemFactory : IFileExplorerItemFactory
    {
        /// <summary>
        /// Start and end lengths passed to both middle-truncation helpers in GetExplorerItemName.
        /// </summary>
        private const int TRUNCATED_NAME_END_LENGTH = 19;
        private const int TRUNCATED_NAME_START_LENGTH = 5;

        private readonly IUserSettingsManager _userSettingsManager;
        private readonly IFileStructureItemFactory _fileStructureItemFactory;
        private readonly IFileTypeIconsService _fileTypeIconsService;

        public FileExplorerItemFactory(
            IUserSettingsManager userSettingsManager,
            IFileStructureItemFactory fileStructureItemFactory,
            IFileTypeIconsService fileTypeIconsService)
        {
            _userSettingsManager = userSettingsManager;
            _fileStructureItemFactory = fileStructureItemFactory;
            _fileTypeIconsService = fileTypeIconsService;
        }

        public FileExplorerItem CreateItem(IndexFile indexFile, string rootPath) => CreateExplorerItemFromIndexFile(indexFile, rootPath, false);
        /// <summary>
        /// Differs from CreateItem only in the isReadOnly flag passed to the item.
        /// </summary>
        public FileExplorerItem CreateReadOnlyItem(IndexFile indexFile, string rootPath) => CreateExplorerItemFromIndexFile(indexFile, rootPath, true);

        private FileExplorerItem CreateExplorerItemFromIndexFile(IndexFile indexFile, string rootPath, bool isReadOnly)
        {
            ProcessItemPaths(GetFileStructureItemFromIndexFile(indexFile, rootPath),
                rootPath,
                out var folderPath,
                out var relativePath,
                out var fsItem);

            var itemName = GetExplorerItemName(fsItem);
            var itemPaths = new ExplorerItemPaths(folderPath, relativePath);
            
            return new FileIndexExplorerItem(itemName,
                itemPaths,
                fsItem,
                indexFile,
                () => _fileTypeIconsService.GetIcon(fsItem),
                GetItemType(fsItem),
                isReadOnly);
        }

        #region File structure item processing methods
        private static void ProcessItemPaths(
            FileStructureItem sourceItem,
            string rootPath,
            out string folderPath,
            out string relativePath,
            out FileStructureItem updatedItem)
        {
            // folderPath is the item's parent. relativePath is that folder relative to rootPath,
            // or folderPath itself when either value is empty.
            folderPath = SysIO.GetParent(sourceItem.Path);
            relativePath = !string.IsNullOrEmpty(folderPath) && !string.IsNullOrEmpty(rootPath)
                ? SysIO.GetRelativePath(rootPath, folderPath)
                : folderPath;

            // Items that already have a parent are returned as they are; the rebuild below only
            // applies to parentless ones.
            if (sourceItem.HasParent)
            {
                updatedItem = sourceItem;
                return;
            }

            // parentPath holds folderPath joined with the item's own name and becomes the path of
            // the rebuilt item.
            var parentPath = SysIO.PathCombine(folderPath, sourceItem.Name);

            // Containers become a Folder and anything else becomes a File. Each gets a new Folder
            // at folderPath, with no parent, as its parent.
            updatedItem = !sourceItem.IsContainer
                ? new File(
                    path: parentPath,
                    parent: new Folder(
                        path: folderPath,
                        parent: null
                    )
                )
                : new Folder(
                    path: parentPath,
                    parent: new Folder(
                        path: folderPath,
                        parent: null
                    )
                );
        }
        #endregion

        private static string GetItemType(FileStructureItem fsItem)
            => !fsItem.IsContainer
                ? TypeHelper.GetFileType(fsItem.Path)
                : TypeHelper.GetFolderType(fsItem.Path);

        private ExplorerItemName GetExplorerItemName(FileStructureItem fsItem)
        {
            var nameWithExtension = fsItem.Name;
            // Both names default to fsItem.Name, so types other than File and Folder show their
            // plain name.
            var nameWithoutExtension = fsItem.Name;
            switch (fsItem)
            {
                case File file:
                    nameWithExtension = file.Name;
                    nameWithoutExtension = file.NameWithoutExtension;
                    break;
                case Folder folder:
                    nameWithExtension = folder.Name;
                    nameWithoutExtension = folder.Name;
                    break;
            }

            // ExtensionsOn picks between the two names; for folders both are the same.
            var name = RegistryService.ExtensionsOn
                ? nameWithExtension
                : nameWithoutExtension;

            var truncatedName = name;
            var isTruncated = false;

            // In List view, truncatedName stays equal to name and isTruncated stays false.
            if (_userSettingsManager.GetViewMode() is not FileExplorerViewMode.List)
            {
                truncatedName = name.TruncateMiddleIfNeeded(TRUNCATED_NAME_START_LENGTH, TRUNCATED_NAME_END_LENGTH);
                isTruncated = name.RequiresTruncatingMiddle(TRUNCATED_NAME_START_LENGTH, TRUNCATED_NAME_END_LENGTH);
            }
            
            // ExplorerItemName receives, in this order, the possibly truncated text, the name with
            // extension, the untruncated chosen name and the truncation flag.
            return new ExplorerItemName(truncatedName, nameWithExtension, name, isTruncated);
        }

        private FileStructureItem GetFileStructureItemFromIndexFile(IndexFile indexFile, string rootPath)
        {
            // The path handed to the structure factory is rootPath joined with the record's
            // relative path, together with the record's item type and the root.
            var path = SysIO.PathCombine(rootPath, indexFile.RelativePath);
            return _fileStructureItemFactory.Create(
                path,
                indexFile.ItemType,
                rootPath
            );
        }

        private class FileIndexExplorerItem : FileExplorerItem
        {

            private readonly IndexFile _indexFile;
            private readonly Func<ImageSource> _typeIconFactory;

            public FileIndexExplorerItem(
                ExplorerItemName itemName,
                ExplorerItemPaths itemPaths,
                FileStructureItem fsItem,
                IndexFile indexFile,
                Func<ImageSource> typeIconFactory,
                string typeDescription,
                bool isReadOnly) : base(itemName, itemPaths, fsItem, typeDescription, isReadOnly)
            {
                _indexFile = indexFile;
                _typeIconFactory = typeIconFactory;

                SizeInBytes = indexFile.SizeInBytes;
                DateModified = indexFile.DateModified;
                InternalSetSyncError(indexFile.SyncError);
                InternalSetCloudId(indexFile.CloudId);
                InternalSetSyncStatus(indexFile.Status);
            }

            /// <summary>
            /// An icon the base class already has is returned as is. Otherwise the icon is worked
            /// out here and stored with QuietlySetIcon.
            /// </summary>
            protected override ImageSource GetIcon()
            {
                var icon = base.GetIcon();
                if (icon is not null)
                {
                    return icon;
                }

                icon = GetFileIcon();
                QuietlySetIcon(icon);

                return icon;
            }

            private ImageSource GetFileIcon()
            {
                try
                {
                    // Embedded bytes are decoded and frozen, which makes the WPF image immutable
                    // and usable from other threads. Decoding errors are swallowed, so a bad icon
                    // falls back to the type icon.
                    if (_indexFile.Icon?.Length > 0)
                    {
                        var image = IconManager.DecodeImage(_indexFile.Icon);
                        image.Freeze();

                        return image;
                    }
                }
                catch (Exception)
                {
                }

                return _typeIconFactory();
            }
        }
    }
}
