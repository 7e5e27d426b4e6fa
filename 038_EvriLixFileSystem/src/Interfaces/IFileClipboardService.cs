/*
 * Declares a clipboard of files waiting to be copied or moved. Items go in with an action and a
 * source locker container. They can then be listed, looked up and checked for, and taken out
 * singly, in bulk, by path or all at once. ClipboardActionSource is a settable locker container
 * held next to the items.
 */
using System.Collections.Generic;
using EvriLix.Core.Contracts;
using EvriLix.FileSystem.Structure;
using EvriLix.Services.FileClipboardService;

namespace EvriLix.FileSystem.Interfaces
{
    public interface IFileClipboardService
    {
        ILockerContainer ClipboardActionSource { get; set; }

        IList<FileClipboardItem> GetAllItems();

        /// <summary>
        /// Returns plain file items for one action. The optional isLockerNewlyMounted flag defaults
        /// to false.
        /// </summary>
        IList<FileStructureItem> GetAllFiles(FileCopyMoveAction action, bool isLockerNewlyMounted = false);

        FileClipboardItem GetItem(FileStructureItem file);

        bool HasItems();

        bool HasItemsFromLocker(string lockerPath);

        bool Exists(FileStructureItem file);

        bool Exists(FileClipboardItem item);

        /// <summary>
        /// Unlike the other two overloads, this one checks a path together with an action rather
        /// than a whole item.
        /// </summary>
        bool Exists(string path, FileCopyMoveAction action);

        void Add(FileStructureItem file, FileCopyMoveAction action, ILockerContainer recent);

        void Add(FileClipboardItem item);

        void Add(IEnumerable<FileStructureItem> items, FileCopyMoveAction action, ILockerContainer recent);

        void Add(IEnumerable<FileClipboardItem> items);

        void Remove(FileStructureItem file);

        void Remove(FileClipboardItem item);

        void Remove(IEnumerable<FileStructureItem> items);

        void Remove(IEnumerable<FileClipboardItem> items);

        void RemovePath(string path);

        void RemoveAll();
    }
}
