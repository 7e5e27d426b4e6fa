/*
 * Builds a File or Folder for a path, together with its parent items. The overloads differ in two
 * ways: the kind is either read from disk with IO.IsFolder or taken from an IndexItemType, and a
 * root path, when given, bounds how far up the parent chain goes. Without a root, only the
 * immediate parent is created.
 */
using EvriLix.Core.Extensions;
using EvriLix.Data.FileIndex;
using EvriLix.SystemBase;
using EvriLix.SystemBase.Utils;

namespace EvriLix.FileSystem.Shared.Structure
{
    [AppScope(Scope.Singleton, true, AppUsing.Both)]
    public class FileStructureItemFactory : IFileStructureItemFactory
    {
        public FileStructureItem Create(string path, string rootPath)
        {
            return CreateItem(path, rootPath, IO.IsFolder(path));
        }

        public FileStructureItem Create(string path, IndexItemType itemType, string rootPath)
        {
            return CreateItem(path, rootPath, itemType == IndexItemType.Folder);
        }

        public FileStructureItem Create(string path)
        {
            return CreateItem(path, IO.IsFolder(path));
        }

        public FileStructureItem Create(string path, IndexItemType itemType)
        {
            return CreateItem(path, itemType == IndexItemType.Folder);
        }

        private static FileStructureItem CreateItem(string path, bool isFolder)
        {
            var parentPath = IO.GetParentPath(path);
            // The parent is always built as a folder and has no parent of its own.
            var parentItem = !string.IsNullOrEmpty(parentPath) ? CreateFileStructureItem(parentPath, null, true) : null;

            return CreateFileStructureItem(path, parentItem, isFolder);
        }

        /// <summary>
        /// Recursive: with root C:\R, the path C:\R\a\b.txt gets parent C:\R\a, whose parent is
        /// C:\R, and C:\R has no parent because it equals the root.
        /// </summary>
        private static FileStructureItem CreateItem(string path, string rootPath, bool isFolder)
        {
            var parentPath = IO.GetParentPath(path);
            if (IsTopLevelItem(path, rootPath, parentPath))
            {
                return CreateFileStructureItem(path, null, isFolder);
            }

            var parentItem = CreateItem(parentPath, rootPath, true);

            return CreateFileStructureItem(path, parentItem, isFolder);
        }

        private static bool IsTopLevelItem(string path, string rootPath, string parentPath)
        {
            // The climb stops when there is no parent path, when the path equals the root ignoring
            // case, or when the path lies outside the root.
            return string.IsNullOrEmpty(parentPath) ||
                   path.EqualsIgnoringCaseInvariantCulture(rootPath) ||
                   !path.StartsWithNoCase(rootPath);
        }

        private static FileStructureItem CreateFileStructureItem(string path, FileStructureItem parentItem, bool isFolder)
        {
            if (!isFolder)
            {
                return new File(path, parentItem);
            }

            return new Folder(path, parentItem);
        }
    }
}
