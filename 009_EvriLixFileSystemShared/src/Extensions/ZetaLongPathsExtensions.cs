/*
 * Turns a ZetaLongPaths file or directory info into the program's own structure item, with a
 * parent Folder built from the containing directory path.
 */
using System;
using EvriLix.FileSystem.Shared.Structure;
using File = EvriLix.FileSystem.Shared.Structure.File;
using ZetaLongPaths;

namespace EvriLix.FileSystem.Shared.Extensions
{
    public static class ZetaLongPathsExtensions
    {
        public static FileStructureItem ToFileStructureItem(this IZlpFileSystemInfo zlpItem)
        {
            // A file takes its DirectoryName as parent, and a directory takes its Parent's
            // OriginalPath. Any other IZlpFileSystemInfo implementation throws
            // ArgumentOutOfRangeException.
            return zlpItem switch
            {
                ZlpFileInfo zlpFileInfo => new File(zlpItem.OriginalPath, new Folder(zlpFileInfo.DirectoryName)),

                ZlpDirectoryInfo zlpDirectoryInfo => new Folder(zlpDirectoryInfo.OriginalPath,
                                                                new Folder(zlpDirectoryInfo.Parent.OriginalPath)),

                _ => throw new ArgumentOutOfRangeException(nameof(zlpItem),
                                                           zlpItem,
                                                           $"{nameof(zlpItem)} can only be of type {nameof(ZlpFileInfo)} or {nameof(ZlpDirectoryInfo)}."),
            };
        }
    }
}
