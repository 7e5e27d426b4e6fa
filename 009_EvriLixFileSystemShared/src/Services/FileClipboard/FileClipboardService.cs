using System;
using System.Collections.Generic;
using System.Linq;
using EvriLix.Data.Contracts;
using EvriLix.Data.Enums;
using EvriLix.FileSystem.Shared.Interfaces;
using EvriLix.FileSystem.Shared.Structure;
using EvriLix.SystemBase.Utils;

namespace EvriLix.FileSystem.Shared.Services.FileClipboard
{
    /// <summary>
    /// The in-app clipboard: the items marked for copy or move, each with its action, and the
    /// locker they were marked in. A path stands once per action.
    /// </summary>
    [AppScope(Scope.Global, shouldLog: true)]
    public class FileClipboardService : IFileClipboardService
    {
        private readonly List<FileClipboardItem> _items = new List<FileClipboardItem>();

        public ILockerContainer? ClipboardActionSource { get; set; }

        public IList<FileClipboardItem> GetAllItems()
        {
            lock (_items)
                return _items.ToList();
        }

        /// <summary>
        /// The items keep the paths they were marked with, also when the source locker was mounted
        /// again for the paste.
        /// </summary>
        public IList<FileStructureItem> GetAllFiles(FileCopyMoveAction action, bool isLockerNewlyMounted = false)
        {
            lock (_items)
                return _items.Where(i => i.Action == action).Select(i => i.File).ToList();
        }

        public FileClipboardItem GetItem(FileStructureItem file)
        {
            lock (_items)
                return _items.FirstOrDefault(i => SamePath(i.File.Path, file.Path));
        }

        public bool HasItems()
        {
            lock (_items)
                return _items.Count > 0;
        }

        public bool HasItemsFromLocker(string lockerPath)
        {
            lock (_items)
                return _items.Count > 0 && (SamePath(ClipboardActionSource?.Path, lockerPath)
                    || _items.Any(i => i.File.Path.StartsWith(lockerPath, StringComparison.OrdinalIgnoreCase)));
        }

        public bool Exists(FileStructureItem file) => GetItem(file) != null;

        public bool Exists(FileClipboardItem item) => Exists(item.File.Path, item.Action);

        public bool Exists(string path, FileCopyMoveAction action)
        {
            lock (_items)
                return _items.Any(i => i.Action == action && SamePath(i.File.Path, path));
        }

        public void Add(FileStructureItem file, FileCopyMoveAction action, ILockerContainer? lockerContainer) =>
            Add(new[] { file }, action, lockerContainer);

        public void Add(FileClipboardItem item) => Add(new[] { item });

        public void Add(IEnumerable<FileStructureItem> items, FileCopyMoveAction action, ILockerContainer? lockerContainer)
        {
            ClipboardActionSource = lockerContainer;
            Add(items.Select(file => new FileClipboardItem(file, action)));
        }

        public void Add(IEnumerable<FileClipboardItem> items)
        {
            lock (_items)
                _items.AddRange(items.Where(item => !Exists(item)));
        }

        public void Remove(FileStructureItem file) => RemovePath(file.Path);

        public void Remove(FileClipboardItem item)
        {
            lock (_items)
                _items.RemoveAll(i => i.Action == item.Action && SamePath(i.File.Path, item.File.Path));
        }

        public void Remove(IEnumerable<FileStructureItem> items)
        {
            foreach (var file in items)
                Remove(file);
        }

        public void Remove(IEnumerable<FileClipboardItem> items)
        {
            foreach (var item in items)
                Remove(item);
        }

        public void RemovePath(string path)
        {
            lock (_items)
                _items.RemoveAll(i => SamePath(i.File.Path, path));
        }

        public void RemoveAll()
        {
            lock (_items)
                _items.Clear();
            ClipboardActionSource = null;
        }

        private static bool SamePath(string? first, string? second) =>
            string.Equals(first, second, StringComparison.OrdinalIgnoreCase);
    }
}
