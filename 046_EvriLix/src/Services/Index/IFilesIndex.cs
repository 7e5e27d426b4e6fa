/*
 * Contract for the in-memory index of a locker's file explorer items: a path-keyed concurrent
 * dictionary of all items and a bindable filtered collection for the view. It covers lookup by
 * path or by cloud id, deletion, creating placeholder items for offloaded content, updating
 * filters, clearing, and a per-path opacity value.
 */
using System;
using System.Collections.Concurrent;
using System.Threading.Tasks;
using Caliburn.Micro;
using EvriLix.Core.Settings;
using EvriLix.Data.Enums;
using EvriLix.Data.Lockers;
using EvriLix.FileExplorer.ViewModels;

namespace EvriLix.Services.Index
{
    public interface IFilesIndex
    {
        event EventHandler CollectionChanged;

        ConcurrentDictionary<string, FileExplorerItem> Files { get; set; }
        BindableCollection<FileExplorerItem> FilteredFiles { get; set; }

        Locker Locker { get; }

        string LockerPath { get; }

        string RootPath { get; }

        bool GetItem(string path, out FileExplorerItem item);
        bool GetItemById(Guid uuid, out FileExplorerItem item);

        void Delete(string path, bool isItemUpdated = false);

        FileExplorerItem CreateOffloadedItem(string path, bool isFile, Guid cloudId, FileStatus defaultStatus = FileStatus.Offloaded);

        Task PerformFilesUpdate(Action<string> filesUpdateAction);

        void TryRemoveFilteredFile(FileExplorerItem itemToRemove);

        Task UpdateFilters(Filter filter);

        void ClearIndex();

        void ClearIndex(Locker locker);

        double GetItemOpacity(string path);
    }
}
