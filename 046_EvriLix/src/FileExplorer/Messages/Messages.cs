/*
 * Message types for explorer state changes, most carrying one or two values set once in the
 * constructor. Empty classes act as pure signals, where the type alone tells subscribers what
 * happened. CommandBarViewModel publishes SearchFilterChanged whenever the search text changes,
 * wrapping the folder path, criteria and search flag.
 */
using System.Collections.ObjectModel;
using EvriLix.Data.Enums;
using EvriLix.Data.Models;
using EvriLix.FileExplorer.ViewModels;
using EvriLix.Services.DragDropService;
using EvriLix.Services.Index;

namespace EvriLix.FileExplorer.Messages
{
    public class FilesCountChangedMessage
    {
        public int Count { get; }

        public FilesCountChangedMessage(int count)
        {
            Count = count;
        }
    }

    public class NewFolderCreatedMessage
    {
    }
    
    /// <summary>
    /// Unlike most messages here, it has no constructor, so both paths are set through the property
    /// setters and may stay null.
    /// </summary>
    public class PathInsideLockerChanged
    {
        public string Path { get; set; }
        public string FriendlyPath { get; set; }
    }

    public class SearchFilterChanged
    {
        public Filter Filter { get; }

        public SearchFilterChanged(Filter filter)
        {
            Filter = filter;
        }
    }

    public class SubscribedToNewCollectionMessage
    {

    }

    public class CloseReadonlyBannerMessage
    {
    }

    /// <summary>
    /// Pairs the kind of progress operation with the files found for it. The array reference is
    /// stored as passed, so receivers see the sender's array.
    /// </summary>
    public class FilesOperationDiscoveryCompletedMessage
    {
        public ProgressOperationType ProgressOperationType { get; }
        public FileOperationDiscoveredFile[] DiscoveredFiles { get; }

        public FilesOperationDiscoveryCompletedMessage(
            ProgressOperationType progressOperationType,
            FileOperationDiscoveredFile[] discoveredFiles)
        {
            ProgressOperationType = progressOperationType;
            DiscoveredFiles = discoveredFiles;
        }
    }

    public class SelectedItemSyncPropertiesUpdatedMessage
    {
    }

    public class FolderCreatedMessage
    {
        public string FolderName { get; }

        public FolderCreatedMessage(string renamedItem)
        {
            FolderName = renamedItem;
        }
    }

    public class ItemRenamedMessage
    {
        public FileExplorerItem RenamedItem { get; }

        public ItemRenamedMessage(FileExplorerItem renamedItem)
        {
            RenamedItem = renamedItem;
        }
    }

    public class ColumnsInitializedMessage
    {
        /// <summary>
        /// A public field rather than a property. It holds the same collection instance the sender
        /// passed, so later changes to that collection are visible to receivers.
        /// </summary>
        public ObservableCollection<Column> Columns;

        public ColumnsInitializedMessage(ObservableCollection<Column> columns)
        {
            Columns = columns;
        }
    }

    public class ItemsSizeAndThumbnailsLoadedMessage
    {
    }

    public class LockerLoadedMessage
    {
        public bool FireEvent { get; set; }

        /// <summary>
        /// FireEvent is true unless the sender passes false.
        /// </summary>
        public LockerLoadedMessage(bool fireEvent = true)
        {
            FireEvent = fireEvent;
        }
    }

    public class ReorderColumnDataTableMessage
    {

    }

    public class StartFileExtensionRecoveryMessage
    {
        
    }
}
