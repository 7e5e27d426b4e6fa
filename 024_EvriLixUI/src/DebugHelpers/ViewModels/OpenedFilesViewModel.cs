/*
 * Exposes the sync engine's currently opened file sessions as a WPF-bindable list that follows the
 * source collection. Each entry's value is projected into a flat OpenedFileModel record, and the
 * key is not used. Collection synchronization is registered so that bound controls lock on the
 * list's SyncRoot when reading it.
 */
using System.Collections;
using JetBrains.Annotations;
using EvriLix.Shared.Contracts.SyncEngine;
using EvriLix.Shared.Data;
using EvriLix.Shared;
using EvriLix.UI.Core;
using ObservableCollections;
using System.Windows.Data;

namespace EvriLix.UI.DebugHelpers.ViewModels;

public class OpenedFilesViewModel : BaseViewModel
{
    public OpenedFilesViewModel(IOpenedFiles openedFiles)
    {
        // The projection copies the session's fields plus the process details nested under
        // ProcessInfo into one row.
        Sessions = openedFiles
            .OpenedSessions
            .ToWpfNotifyCollectionChanged(kvp => new OpenedFileModel
            {
                Count = kvp.Value.Count,
                Path = kvp.Value.Path,
                FileId = kvp.Value.FileId,
                ProcessId = kvp.Value.ProcessInfo.ProcessId,
                SessionId = kvp.Value.ProcessInfo.SessionId,
                PackageName = kvp.Value.ProcessInfo.PackageName,
                ImagePath = kvp.Value.ProcessInfo.ImagePath,
            });

        // WPF takes this lock when it reads the collection, which lets changes come from threads
        // other than the UI thread.
        BindingOperations.EnableCollectionSynchronization(Sessions, ((ICollection)Sessions).SyncRoot);
    }

    public INotifyCollectionChangedSynchronizedViewList<OpenedFileModel> Sessions { get; }

    [PublicAPI]
    public record OpenedFileModel
    {
        public required int Count { get; init; }

        public required string Path { get; init; }

        public required FileId FileId { get; init; }

        public required uint ProcessId { get; init; }

        public required uint SessionId { get; init; }

        public required string PackageName { get; init; }

        public required string ImagePath { get; init; }
    }
}
