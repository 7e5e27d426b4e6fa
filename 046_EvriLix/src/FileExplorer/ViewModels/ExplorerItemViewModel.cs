/*
 * Represents one file or folder in an explorer listing as a bindable Caliburn screen, wrapping a
 * long-path file system info in a Folder or File structure item. It shares state with a FilesIndex
 * keyed by path: cloud id, sync status, size, modified date and icon are first looked up on the
 * index entry with the same path and copied from it, and computed directly only when no entry
 * exists. Changing SyncStatus refreshes size, date and icon in the background, pushes the status
 * to the matching filtered index entry, and recomputes the status of every ancestor folder found
 * in the index. The display name is computed once and cached, truncated in the middle except in
 * Tiles view.
 */
using Caliburn.Micro;
using EvriLix.Core.Contracts;
using EvriLix.Core.Extensions;
using EvriLix.Core.Registry;
using EvriLix.Data.Client.Contracts.DragDrop;
using EvriLix.Data.Contracts;
using EvriLix.Data.Enums;
using EvriLix.Data.Models.Cloud;
using EvriLix.FileExplorer.Enums;
using EvriLix.FileExplorer.Helpers;
using EvriLix.FileSystem.Shared.Structure;
using EvriLix.Services.Index;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Media;
using EvriLix.Cloud.Helpers;
using EvriLix.Core.Functional;
using EvriLix.Services.DragDropService;
using EvriLix.SystemBase;
using EvriLix.UIControls.Interfaces;
using ZetaLongPaths;
using FileStructureFile = EvriLix.FileSystem.Shared.Structure.File;

namespace EvriLix.FileExplorer.ViewModels
{
    public class ExplorerItemViewModel : Screen, IDragItem, IDropTargetItem, IDropTarget, IColumnProperties, IExplorerItem
    {
        private readonly IUserSettingsManager _userSettingsManager;

        /// <summary>
        /// Pause between readability checks in DelayUntilAvailable; with the 5 tries used for
        /// thumbnails, a file is waited on for about five seconds.
        /// </summary>
        private readonly TimeSpan _fileReadabilityDelay = TimeSpan.FromSeconds(1);
        private string _cloudId;
        /// <summary>
        /// These start and end lengths go to the middle-truncation helpers in GetName and
        /// GetIsTruncated.
        /// </summary>
        private const int TRUNCATED_NAME_END_LENGTH = 19;
        private const int TRUNCATED_NAME_START_LENGTH = 5;

        public string NameWithExtension { get; private set; }
        public string NameWithoutExtension { get; private set; }

        public IZlpFileSystemInfo ContentItem { get; private set; }
        /// <summary>
        /// When the local id is blank, the getter copies a non-blank id from the index entry with
        /// the same path, and that copy is kept.
        /// </summary>
        public string CloudId
        {
            get
            {
                // GetCloudId reads only the backing field, so this lookup cannot recurse even when
                // the index entry is this same instance.
                if (string.IsNullOrWhiteSpace(_cloudId) && FilesIndex.GetItem(Item.Path, out ExplorerItemViewModel existingItem) && !string.IsNullOrWhiteSpace(existingItem.GetCloudId()))
                    _cloudId = existingItem.GetCloudId();

                return _cloudId;
            }
            set => _cloudId = value;
        }

        public FileStructureItem Item { get; private set; }

        private byte[] _iconBytes;
        private ImageSource _icon;

        public ImageSource Icon
        {
            get => _icon;
            // Setting null also empties the cached bytes and clears ThumbnailSet, so the next
            // LoadThumbnail resolves the icon again and fetches a fresh thumbnail.
            set
            {
                Set(ref _icon, value);
                if (value == null)
                {
                    _iconBytes = new byte[0];
                    ThumbnailSet = false;
                }
            }
        }

        public bool ThumbnailSet { get; set; }

        private bool _isSelected;

        public bool IsSelected
        {
            get => _isSelected;
            set => Set(ref _isSelected, value);
        }

        private double _opacity;

        public double Opacity
        {
            // While a FilesIndex is present, the per-path opacity from the index wins and the
            // value stored by the setter is ignored.
            get => GetOpacity();
            set => Set(ref _opacity, value);
        }

        private bool _isDropTarget;

        public bool IsDropTarget
        {
            get => _isDropTarget;
            set => Set(ref _isDropTarget, value);
        }

        private bool _renaming;

        public bool Renaming
        {
            get => _renaming;
            set => Set(ref _renaming, value);
        }

        private string _itemSize;

        public string ItemSize
        {
            // Blank for folders and for items whose sync status is Updating.
            get => !Item.IsContainer && SyncStatus != FileStatus.Updating ? _itemSize : string.Empty;
            set => Set(ref _itemSize, value);
        }

        private long _sizeInBytes;

        public long SizeInBytes
        {
            get => _sizeInBytes;
            set => Set(ref _sizeInBytes, value);
        }

        private string _visibleName;

        public string Name => GetName();

        private bool? _isTruncated;

        public bool IsTruncated => GetIsTruncated();

        private string _newName;

        public string NewName
        {
            get => _newName;
            set => Set(ref _newName, value);
        }

        public bool ExtensionsOn => RegistryService.ExtensionsOn;

        public bool IsDeleteInProgress { get; set; }

        public readonly FilesIndex FilesIndex;

        public string FolderPath { get; set; }
        public string ParentPath { get; set; }

        private FileStatus _syncStatus;

        /// <summary>
        /// The early return keeps OnSyncStatusChanged, which starts background work and walks up
        /// the parents, from running on assignments that change nothing.
        /// </summary>
        public FileStatus SyncStatus
        {
            get => _syncStatus;
            set
            {
                if (_syncStatus == value)
                {
                    return;
                }
                Set(ref _syncStatus, value);
                OnSyncStatusChanged();
            }
        }

        private string _syncError;

        public string SyncError
        {
            get => _syncError;
            set => Set(ref _syncError, value);
        }

        public string Type => Item.IsContainer
            ? GetFolderType()
            : GetFileType();

        /// <summary>
        /// "g" gives the culture's short date plus short time; the string is empty while Updating
        /// or when no date is known.
        /// </summary>
        public string DateModifiedString => SyncStatus != FileStatus.Updating && DateModified.HasValue
            ? DateModified?.ToString("g", System.Globalization.CultureInfo.CurrentCulture)
            : string.Empty;

        private DateTime? _dateModified;

        public DateTime? DateModified
        {
            get => _dateModified;
            set
            {
                _dateModified = value;
                // DateModifiedString is derived from this value, so its change is raised here.
                NotifyOfPropertyChange("DateModifiedString");
            }
        }

        public bool IsHidden { get; set; }

        public bool IsFolder => Item?.IsContainer ?? false;

        public bool IsReadOnly { get; set; }

        public ExplorerItemViewModel(IZlpFileSystemInfo item, FilesIndex filesIndex, string rootPath, IUserSettingsManager userSettingsManager, bool isReadOnly)
        {
            // Must be assigned before the GetName call below, which reads the view mode.
            _userSettingsManager = userSettingsManager;

            // Anything that is not a directory is treated as a file.
            if (item is ZlpDirectoryInfo directory)
            {
                Item = new Folder(directory.OriginalPath, new Folder(directory.Parent.OriginalPath));
                NameWithExtension = directory.Name;
                NameWithoutExtension = directory.Name;
            }
            else
            {
                var file = item as ZlpFileInfo;
                Item = new FileStructureFile(item.OriginalPath, new Folder(file?.DirectoryName));
                NameWithExtension = file?.Name;
                NameWithoutExtension = file?.NameWithoutExtension;

                // A blank base name falls back to the full name so the item never shows an empty
                // label.
                if (string.IsNullOrWhiteSpace(NameWithoutExtension))
                    NameWithoutExtension = NameWithExtension;
            }

            FilesIndex = filesIndex;

            GetName();
            ContentItem = item;

            // The item's own parent path is passed, so this only fills FolderPath and ParentPath
            // and leaves Item unchanged.
            UpdateParentPath(Item.Parent.Path, rootPath);

            _opacity = 1;
            IsReadOnly = isReadOnly;

            // Carries sync state over from an existing index entry for the same path; assigning a
            // status different from the current one runs OnSyncStatusChanged.
            if (FilesIndex.GetItem(item.OriginalPath, out ExplorerItemViewModel itemIndex))
            {
                SyncStatus = itemIndex.SyncStatus;
                SyncError = itemIndex.SyncError;
            }
        }

        /// <summary>
        /// ParentPath is FolderPath with rootPath removed and one leading backslash dropped: root
        /// C:\L and parent C:\L\Docs\A give Docs\A. When FolderPath is empty, ParentPath keeps its
        /// old value.
        /// </summary>
        public void UpdateParentPath(string parentPath, string rootPath)
        {
            FolderPath = parentPath;
            if (!string.IsNullOrEmpty(FolderPath))
            {
                ParentPath = string.IsNullOrEmpty(rootPath) ? FolderPath : FolderPath.Replace(rootPath, string.Empty);
                ParentPath = ParentPath.StartsWith(@"\") ? ParentPath.Substring(1) : ParentPath;
            }

            // If the parent differs (ignoring case), only the in-memory path objects are rebuilt
            // at parentPath plus the item name; nothing on disk is touched.
            if (!Item.HasParent || Item.Parent.Path.EqualsIgnoringCase(parentPath)) return;

            var newParentPath = IO.PathCombine(parentPath, NameWithExtension);

            ContentItem = Item.IsContainer ? new ZlpDirectoryInfo(newParentPath) : new ZlpFileInfo(newParentPath);

            if (Item.IsContainer)
                Item = new Folder(newParentPath, new Folder(parentPath));
            else
                Item = new FileStructureFile(newParentPath, new Folder(parentPath));
        }

        /// <summary>
        /// Prefers the index entry: its date is read from disk only if missing or forceUpdate is
        /// set, and is then copied here. Without an entry, the item's own date is read.
        /// </summary>
        public void GetModifiedDate(bool forceUpdate = false)
        {
            if (FilesIndex.GetItem(Item.Path, out var item))
            {
                if (!item.DateModified.HasValue || forceUpdate)
                    item.GetFileModifiedDate();

                DateModified = item.DateModified;
            }
            else
                GetFileModifiedDate();
        }

        public void GetFileModifiedDate()
        {
            DateModified = Item.GetFileModifiedDate();
        }

        /// <summary>
        /// Computed once and cached; later changes to ExtensionsOn do not change the result.
        /// </summary>
        public bool GetIsTruncated()
        {
            if (_isTruncated != null)
                return _isTruncated.Value;

            var visualLength = ExtensionsOn ? NameWithExtension : NameWithoutExtension;
            _isTruncated = visualLength.RequiresTruncatingMiddle(TRUNCATED_NAME_START_LENGTH, TRUNCATED_NAME_END_LENGTH);
            return _isTruncated.Value;
        }

        /// <summary>
        /// Cached after the first non-empty result; Tiles view keeps the full name, and other views
        /// truncate it in the middle.
        /// </summary>
        private string GetName()
        {
            if (!string.IsNullOrEmpty(_visibleName))
                return _visibleName;

            var visualLength = ExtensionsOn ? NameWithExtension : NameWithoutExtension;

            if (_userSettingsManager.GetViewMode() != ViewEnum.Tiles)
                _visibleName = visualLength.TruncateMiddleIfNeeded(TRUNCATED_NAME_START_LENGTH, TRUNCATED_NAME_END_LENGTH);
            else
                _visibleName = visualLength;
            return _visibleName;
        }

        /// <summary>
        /// Recurses up the tree, ending at the first ancestor missing from the index or at an item
        /// with no parent. Setting a changed status on the parent also runs the parent's own
        /// OnSyncStatusChanged.
        /// </summary>
        public async Task UpdateParent()
        {
            if (!(Item.HasParent && FilesIndex.GetItem(Item.Parent.Path, out var parentItem))) return;

            // Takes every non-folder index entry at any depth below the parent. The trailing
            // separator keeps C:\A\B from matching C:\A\BC\file.
            var statuses = FilesIndex.Files
                .Where(f => !f.Value.Item.IsContainer && f.Key.StartsWith($@"{parentItem.Item.Path}{Path.DirectorySeparatorChar}"))
                .Select(f => f.Value.SyncStatus)
                .ToList();

            parentItem.SyncStatus = GetParentStatus(statuses);
            // Zero makes the parent's next GetViewItemSize recompute its size.
            parentItem.SizeInBytes = 0;

            await parentItem.UpdateParent();
        }

        /// <summary>
        /// Uses the per-status counts from the helper, with priority Error, Syncing, Queued, then
        /// Offline. For {Updating, Synced, Synced}, none of those four appear, Updating is 1 not 0,
        /// and 1 is not 3, so the result is Synced. For all Updating, the result is Updating.
        /// </summary>
        private FileStatus GetParentStatus(List<FileStatus> statuses)
        {
            var syncStatuses = SyncStatusHelper.GetSyncDictionary(statuses);
            if (syncStatuses[FileStatus.Error] > 0)
                return FileStatus.Error;
            if (syncStatuses[FileStatus.Syncing] > 0)
                return FileStatus.Syncing;
            if (syncStatuses[FileStatus.Queued] > 0)
                return FileStatus.Queued;
            if (syncStatuses[FileStatus.Offline] > 0)
                return FileStatus.Offline;
            if (syncStatuses[FileStatus.Updating] == 0 && syncStatuses[FileStatus.Synced] == 0)
                return FileStatus.None;
            if (syncStatuses[FileStatus.Updating] == statuses.Count)
                return FileStatus.Updating;
            return FileStatus.Synced;
        }

        /// <summary>
        /// Writes the backing field directly, so OnSyncStatusChanged does not run again; the status
        /// is not pushed back to the index and the parents are not walked twice.
        /// </summary>
        private void SetSyncStatus(FileStatus status)
        {
            _syncStatus = status;
            NotifyOfPropertyChange("SyncStatus");
            TaskRunner.Run(UpdateSyncStatusAssociatedProperties);
        }

        /// <summary>
        /// For Updating, the date, size and size text are blanked. If the item exists, the icon is
        /// cleared so it is resolved again; size is recomputed only when the cached size is zero.
        /// </summary>
        private void UpdateSyncStatusAssociatedProperties()
        {
            if (_syncStatus == FileStatus.Updating)
            {
                DateModified = null;
                SizeInBytes = 0;
                ItemSize = string.Empty;
                LoadThumbnail();
            }

            if (Item.Exists())
            {
                Icon = null;
                GetViewItemSize();
                GetModifiedDate();
                LoadThumbnail();
            }
        }

        public void SetItemSizeIfUnset()
        {
            // Zero counts as unset, so a real zero-byte size is read again on each call.
            if (_sizeInBytes != 0) return;

            SetItemSize(Item.GetItemSize());
        }

        public void SetItemSize(long sizeInBytes)
        {
            SizeInBytes = sizeInBytes;
            ItemSize = _sizeInBytes.FormatBytes();
        }

        /// <summary>
        /// Stores the image in the backing field without raising a change; bindings see it once
        /// Icon is assigned. Null bytes leave the current image untouched.
        /// </summary>
        public void SetIcon(byte[] imageSource)
        {
            _iconBytes = imageSource;
            if (_iconBytes != null)
            {
                _icon = IconManager.DecodeImage(_iconBytes);
                _icon.Freeze();
            }
        }

        public void SetIcon(ImageSource image)
        {
            try
            {
                if (image == null)
                    return;

                // A frozen image can be read on the UI thread even though it was produced on a
                // background task; Freeze throws for images that cannot be frozen.
                image.Freeze();
                Icon = image;
            }
            catch (Exception)
            {
                // Invalid operation due to Thumbnail released on API invocation
            }
        }

        public async Task LoadThumbnail()
        {
            // A cached image is assigned again only to raise the property change.
            if (_icon != null)
            {
                Icon = _icon;
                return;
            }

            if (Item is Folder)
            {
                SetIcon(IconManager.ResolveFolderIcon(IconSize.Medium, ((Folder)Item).AnyChildrenItems()));
                return;
            }

            if (FilesIndex.GetItem(Item.Path, out var itemIndex))
            {
                // GetIconByExtension also caches on the index entry, so that entry's Icon is
                // non-null afterwards and the next line copies it.
                if (itemIndex.Icon == null)
                    SetIcon(itemIndex.GetIconByExtension());

                SetIcon(itemIndex.Icon);

                // A thumbnail already loaded into the index entry, or an item still Updating,
                // keeps the icon that was resolved from the file type.
                if (itemIndex.ThumbnailSet || SyncStatus == FileStatus.Updating)
                    return;

                await Task.Run(async () => { await UpdateIconFromThumbnail(itemIndex); });
            }
            else
            {
                SetIcon(GetIconByExtension());
                if (SyncStatus == FileStatus.Updating)
                    return;

                await Task.Run(async () => { await UpdateIconFromThumbnail(); });
            }
        }

        private ImageSource GetIconByExtension()
        {
            // Stored bytes take precedence over the cached image; otherwise the file-type icon is
            // resolved once and cached.
            if (_iconBytes != null && _iconBytes.Length != 0)
                _icon = IconManager.DecodeImage(_iconBytes);

            return _icon ?? (_icon = IconManager.GetFileTypeIcon(Item.Path, IconSize.Medium, Item.IsContainer));
        }

        /// <summary>
        /// Folders skip the readability wait. After success both this item and the given index
        /// entry are marked ThumbnailSet, so later LoadThumbnail calls skip the fetch.
        /// </summary>
        private async Task UpdateIconFromThumbnail(ExplorerItemViewModel indexItem = null)
        {
            if (!Item.Exists())
                return;

            if (!Item.IsContainer && !await DelayUntilAvailable(Item.Path, 5))
                return;

            var image = IconManager.GetShellFileThumbnail(Item.Path, IconSize.Medium);
            SetIcon(image);
            ThumbnailSet = true;

            if (indexItem == null) return;

            indexItem.SetIcon(image);
            indexItem.ThumbnailSet = true;
        }

        /// <summary>
        /// Checks once right away, then up to maxTries times after each delay. With 5 tries that is
        /// 6 checks and at most 5 one-second waits before giving up with false.
        /// </summary>
        private async Task<bool> DelayUntilAvailable(string fileName, int maxTries)
        {
            if (IO.IsFileReadable(fileName))
                return true;

            var tries = 0;
            do
            {
                await Task.Delay(_fileReadabilityDelay);
                if (IO.IsFileReadable(fileName))
                    return true;
                tries++;
            } while (tries < maxTries);

            return false;
        }

        /// <summary>
        /// A positive cached size is returned as is. Otherwise the index entry's size is filled if
        /// needed and copied; without an entry, the size is computed from disk.
        /// </summary>
        public long GetViewItemSize()
        {
            if (_sizeInBytes > 0)
                return _sizeInBytes;

            if (FilesIndex.GetItem(Item.Path, out var itemIndex))
            {
                if (itemIndex.SizeInBytes == 0)
                    itemIndex.SetItemSizeIfUnset();

                SetItemSize(itemIndex.SizeInBytes);
            }
            else
            {
                _sizeInBytes = Item.GetItemSize();
                ItemSize = _sizeInBytes.FormatBytes();
            }

            return _sizeInBytes;
        }

        private double GetOpacity()
        {
            if (FilesIndex == null)
                return _opacity;

            return FilesIndex.GetItemOpacity(Item.Path);
        }

        /// <summary>
        /// Makes bindings re-read Name; GetName returns its cached text whenever one is set.
        /// </summary>
        public void UpdateNameTruncation()
        {
            NotifyOfPropertyChange("Name");
        }

        private string GetFileType()
        {
            return TypeHelper.GetFileType(Item.Path);
        }

        private string GetFolderType()
        {
            return TypeHelper.GetFolderType(Item.Path);
        }

        private string GetCloudId()
        {
            return _cloudId;
        }

        /// <summary>
        /// Unlike the CloudId setter, blank values are ignored, so a known id is never cleared
        /// here.
        /// </summary>
        public void SetCloudId(string cloudId)
        {
            if (!string.IsNullOrWhiteSpace(cloudId))
                _cloudId = cloudId;
        }

        /// <summary>
        /// Path is built from the current folder and NewPath from targetPath, both with the same
        /// file name; Id goes through the CloudId getter and may be filled from the index.
        /// </summary>
        public SimplifiedNLCloudFile ToSimplifiedNLCloudFile(string targetPath)
        {
            return new SimplifiedNLCloudFile
            {
                Path = IO.PathCombine(FolderPath, NameWithExtension),
                NewPath = IO.PathCombine(targetPath, NameWithExtension),
                Id = CloudId
            };
        }

        private void OnSyncStatusChanged()
        {
            TaskRunner.Run(UpdateSyncStatusAssociatedProperties);
            // SetSyncStatus on that entry does not cascade again, so the status spreads one step
            // and stops.
            var fileInIndex = FilesIndex?.FilteredFiles?.ToList().FirstOrDefault(ff => ff?.Item?.Path == Item.Path);
            fileInIndex?.SetSyncStatus(_syncStatus);

            TaskRunner.Run(UpdateParent);
        }

        /// <summary>
        /// With extensions shown, files are edited without their extension; folders and
        /// extension-hidden names are returned unchanged.
        /// </summary>
        public string GetEditableTitle(string currentTitle)
        {
            return RegistryService.ExtensionsOn && !IsFolder ? IO.GetFileNameWithoutExtension(currentTitle) : currentTitle;
        }
    }
}
