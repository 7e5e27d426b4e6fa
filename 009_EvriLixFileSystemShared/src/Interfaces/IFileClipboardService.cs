/*
 * Defines a clipboard of file structure items waiting to be copied or moved. Items are added
 * singly or in batches, each with a FileCopyMoveAction and an optional source locker container.
 * They are then checked, looked up, and removed by item, by path, or all at once.
 */
using System.Collections.Generic;
using EvriLix.Data.Contracts;
using EvriLix.Data.Enums;
using EvriLix.FileSystem.Shared.Structure;

namespace EvriLix.FileSystem.Shared.Interfaces
{
    public interface IFileClipboardService
    {
        ILockerContainer? ClipboardActionSource { get; set; }

        IList<FileClipboardItem> GetAllItems();

        /// <summary>
        /// isLockerNewlyMounted is optional and defaults to false.
        /// </summary>
        IList<FileStructureItem> GetAllFiles(FileCopyMoveAction action, bool isLockerNewlyMounted = false);

        FileClipboardItem GetItem(FileStructureItem file);

        bool HasItems();

        bool HasItemsFromLocker(string lockerPath);

        bool Exists(FileStructureItem file);

        bool Exists(FileClipboardItem item);

        /// <summary>
        /// This overload also takes the action, so the same path under a different action is
        /// checked separately.
        /// </summary>
        bool Exists(string path, FileCopyMoveAction action);

        void Add(FileStructureItem file, FileCopyMoveAction action, ILockerContainer? lockerContainer);

        void Add(FileClipboardItem item);

        /// <summary>
        /// The whole batch shares one action and talleto.
        /// </summary>
        void Add(IEnumerable<FileStructureItem> items, FileCopyMoveAction action, ILockerContainer? lockerContainer);

        void Add(IEnumerable<FileClipboardItem> items);

        void Remove(FileStructureItem file);

        void Remove(FileClipboardItem item);

        void Remove(IEnumerable<FileStructureItem> items);

        void Remove(IEnumerable<FileClipboardItem> items);

        /// <summary>
        /// Removes by path string, for callers that hold no structure item.
        /// </summary>
        void RemovePath(string path);

        void RemoveAll();
    }
}
