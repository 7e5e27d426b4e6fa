/*
 * Shows details of the current file-explorer selection in the right sidebar: a name header, type
 * and size text, date modified, media dimensions or length, a shared sync status and a thumbnail.
 * Event-aggregator messages are not handled inline. Each handler pushes its work onto a
 * LastTaskRunner and returns at once. A non-empty selection replaces the stored item list, raises
 * change notifications for the computed properties, and then SetupInfoToShow rebuilds the text and
 * queues an icon request. A timer later takes only the newest queued request under a semaphore and
 * renders its thumbnail, caching the result under a SHA1 of the item paths. MakeLocal and Offload
 * set the new status on the items and panel first, then call the base class and the cloud file
 * events service.
 */
using Caliburn.Micro;
using Microsoft.WindowsAPICodePack.Shell;
using Microsoft.WindowsAPICodePack.Shell.PropertySystem.ShellProperties;
using EvriLix.Data.Client.Contracts.Windows;
using EvriLix.SystemBase.Utils;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Media;
using Constants = EvriLix.Data.Defaults.Constants;
using File = EvriLix.FileSystem.Shared.Structure.File;

namespace EvriLix.Sidebar.SelectedItemInfo.ViewModels
{
    using SystemBase;
    using Core.Extensions;
    using Core.Functional;
    using Core.TaskRunner;
    using Melranex.Communication.Ipc.Cache;
    using Core.Topics.FileSystem.Cloud;
    using Data.Client;
    using Data.Client.Contracts;
    using Data.Client.Contracts.Windows;
    using Data.Client.Messages;
    using Data.Contracts;
    using Data.Defaults;
    using Data.Enums;
    using Data.FileIndex;
    using Data.Languages;
    using Data.Lockers;
    using Data.Models.Cloud;
    using FileExplorer.Helpers;
    using FileExplorer.Messages;
    using FileExplorer.ViewModels;
    using FileSystem.Shared;
    using FileSystem.Shared.Icons;
    using FileSystem.Shared.Icons.Enums;
    using FileSystem.Shared.Structure;
    using Logging.Enums;
    using Logging.Interfaces;
    using Services;
    using Services.LockerContents;
    using Sidebar.SideBarShared.Enums;
    using Sidebar.SideBarShared.ViewModels;
    using SystemBase.Extensions;
    using EvriLix.Sidebar.Messages;
    using EvriLix.Sidebar.SelectedItemInfo.Enums;
    using EvriLix.Sidebar.SelectedItemInfo.Models;
    using EvriLix.Core.Analytics;

    [AppScope(Scope.Transient, isWindow: false, appUsing: AppUsing.Sidebar)]
    public class SelectedItemInfoViewModel : RightSideBarBaseViewModel, IHandle<SelectionChangedMessage>,
        IHandle<ParentContainerCollapsedMessage>, IHandle<ShowParentFolderInfo>,
        IHandle<SelectedItemSyncPropertiesUpdatedMessage>,
        IHandle<LockerContentsReset>
    {
        /// <summary>
        /// Replaced as a whole on each non-empty selection and read by every computed property
        /// below, so an empty selection message leaves the previous info in place.
        /// </summary>
        private List<FileExplorerItem> _selectedItems = new List<FileExplorerItem>();
        private readonly INavigator _navigator;
        private readonly IFileImporterService _fileImporterService;
        private readonly IMelranexLogger _logger;
        private readonly ICurrentContainer _currentContainer;
        private readonly ICloudFileEventsService _cloudFileEventsService;
        private readonly ILockerContentsService _lockerContentsService;

        /// <summary>
        /// Every message handler routes its work through this runner instead of awaiting it, so
        /// HandleAsync can return a completed task immediately.
        /// </summary>
        private readonly LastTaskRunner _lastTaskRunner = new LastTaskRunner();
        /// <summary>
        /// Holds pending icon requests; the timer handler pops only the top, newest one and clears
        /// the rest, so a burst of selection changes renders just the last selection.
        /// </summary>
        private readonly ConcurrentStack<SidebarIconRefreshItem> _iconsUpdateStack = new ConcurrentStack<SidebarIconRefreshItem>();
        /// <summary>
        /// Makes the pop-and-clear in the timer handler one step with respect to other Elapsed
        /// callbacks, which System.Timers raises on thread-pool threads.
        /// </summary>
        private readonly SemaphoreSlim _iconRefreshSemaphore = new SemaphoreSlim(1, 1);
        private readonly System.Timers.Timer _timer;

        /// <summary>
        /// Caps how many item thumbnails GetItemStack puts into the composite multi-selection icon.
        /// </summary>
        private const int MaxItemsInMultiselect = 5;
        /// <summary>
        /// Stacking offset in pixels at the base size; MakeMultipleItemSelectionIcon scales it with
        /// PreviewedDimensions.
        /// </summary>
        private const int DefaultIconOffset = 5;
        private const int BaseIconSize = 128;

        private bool _parentCollapsed;
        private bool _isSizeVisible;
        private long _selectionSize;
        private string _itemName;
        private FileStatus _syncStatus;
        private string _subText;
        private ImageSource _icon;
        private int _previewedDimenions;
        private string _mediaFileDimensions;
        private string _dateModified;
        private string _videoLength;
        /// <summary>
        /// Rendered thumbnails keyed by GetSha1Hash of the selected paths; OnThumbnailsLoaded
        /// empties it so later renders are rebuilt.
        /// </summary>
        private readonly CacheDictionary<string, ImageSource> _imageSources = new CacheDictionary<string, ImageSource>(Constants.ImageCacheLifetime);
        /// <summary>
        /// Recomputed on every read from the first selected item.
        /// </summary>
        public override InfoTypeStatusEnum InfoType => GetInfoType();

        public override FileStatus FileStatus => GetSyncStatus();

        public SelectedItemInfoViewModel(INavigator navigator, IFileImporterService fileImportService,
            ICurrentContainer currentContainer, IWindowManager windowManager,
            ITrayCloudGrpcService trayCloudGrpcService, IConnectivityClient connectivityClient, IMessageDialogService messageDialogService,
            ICloudFileEventsService cloudFileEventsService, ILockerContentsService lockerContentsService, IMelranexLogger logger) :
            base(windowManager, connectivityClient, messageDialogService, trayCloudGrpcService)
        {
            _navigator = navigator;
            _fileImporterService = fileImportService;
            _currentContainer = currentContainer;
            _cloudFileEventsService = cloudFileEventsService;
            _logger = logger;
            _lockerContentsService = lockerContentsService;

            // The timer is only created here; RetrieveIcon starts it. Removing the handler before
            // adding it keeps a single subscription.
            _timer = new System.Timers.Timer(Constants.RightSidebarIconRefreshTime.TotalMilliseconds);
            _timer.Elapsed -= OnSidebarIconRefreshTimer;
            _timer.Elapsed += OnSidebarIconRefreshTimer;
        }

        public bool ParentCollapsed
        {
            get => _parentCollapsed;
            set => Set(ref _parentCollapsed, value);
        }

        public bool IsSizeVisible
        {
            get => _isSizeVisible;
            set => Set(ref _isSizeVisible, value);
        }

        public string ItemName
        {
            get => _itemName;
            set => Set(ref _itemName, value);
        }

        public FileStatus SyncStatus
        {
            get => _syncStatus;
            set => Set(ref _syncStatus, value);
        }

        public string SubText
        {
            get => _subText;
            set => Set(ref _subText, value);
        }

        public override ImageSource Icon
        {
            get => _icon;
            set => Set(ref _icon, value);
        }

        public int PreviewedDimensions
        {
            get => _previewedDimenions;
            set => Set(ref _previewedDimenions, value);
        }
        
        public string MediaFileDimensions 
        {
            get => _mediaFileDimensions;
            set => Set(ref _mediaFileDimensions, value);
        }
        
        public string DateModified
        {
            get => _dateModified;
            set => Set(ref _dateModified, value);
        }
        
        public string VideoLength
        {
            get => _videoLength;
            set => Set(ref _videoLength, value);
        }

        /// <summary>
        /// These properties have no setters; OnSelectionChanged and SetupInfoToShow raise their
        /// change notifications by hand after the selection or status changes.
        /// </summary>
        public bool IsMultiSelect => _selectedItems.Count > 1;
        /// <summary>
        /// A null list yields false through the default of bool.
        /// </summary>
        public bool IsAnyOffloaded => _selectedItems?.Any(f => f != null && f.SyncStatus == FileStatus.Offloaded) ?? default;
        public bool AreFileDetailsShown => !IsMultiSelect && !IsAnyOffloaded;
        /// <summary>
        /// True only when every selected item has the same status, all are files or all are
        /// folders, and that shared status is listed in Constants.ShownFileStatusInInfoPanel.
        /// </summary>
        public bool AreFileStatusSwitchShown => SelectedItemsWithSameStatus() && SelectedItemsAreSameType() && Constants.ShownFileStatusInInfoPanel.Contains(SyncStatus);
        /// <summary>
        /// Only the first item is checked, so a mixed selection counts as a folder selection when a
        /// folder comes first.
        /// </summary>
        public bool IsFolderSelected => _selectedItems.FirstOrDefault()?.Item.IsContainer ?? false;
        public bool IsOffloaded => SyncStatus.IsOffloaded();
        public bool IsLocalSynced => SyncStatus.IsLocalSynced();

        public Task HandleAsync(SelectionChangedMessage message, CancellationToken cancellationToken)
        {
            _lastTaskRunner.Push(() => OnSelectionChanged(message.FileExplorerItems, message.ShowFileSize, message.SelectionSize));
            return Task.CompletedTask;
        }

        public Task HandleAsync(ShowParentFolderInfo message, CancellationToken cancellationToken)
        {
            _lastTaskRunner.Push(ParentFolderSelected);
            return Task.CompletedTask;
        }

        public Task HandleAsync(SelectedItemSyncPropertiesUpdatedMessage message, CancellationToken cancellationToken)
        {
            _lastTaskRunner.Push(OnThumbnailsLoaded);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Items and the panel show LocalSynced before the base-class call is awaited, so the view
        /// updates before that work finishes.
        /// </summary>
        public async Task MakeLocal()
        {
            foreach (var item in _selectedItems)
            {
                item.SyncStatus = FileStatus.LocalSynced;
            }
            SyncStatus = FileStatus.LocalSynced;
            // The second argument is the last reported selection size, which GetSubText formats as
            // a byte size.
            SetupInfoToShow(_isSizeVisible, _selectionSize);
            // The cloud file array is built from the selection as it stands at this moment.
            await MakeLocal(_currentContainer.GetLocker(), _selectedItems.SelectToArray(MapToCloudFile));
            _cloudFileEventsService.ConvertSyncSettingsToCloudAndLocally();
        }

        /// <summary>
        /// Mirrors MakeLocal, using CloudOnly and the matching cloud events service call.
        /// </summary>
        public async Task Offload()
        {
            foreach (var item in _selectedItems)
            {
                item.SyncStatus = FileStatus.CloudOnly;
            }
            SyncStatus = FileStatus.CloudOnly;
            SetupInfoToShow(_isSizeVisible, _selectionSize);
            await Offload(_currentContainer.GetLocker(), _selectedItems.SelectToArray(MapToCloudFile));
            _cloudFileEventsService.ConvertSyncSettingsToCloudOnly();
        }

        /// <summary>
        /// Name is the item's relative path joined with its name and extension; Id passes through
        /// ToStringOrNullIfEmpty.
        /// </summary>
        private SimplifiedNLCloudFile MapToCloudFile(FileExplorerItem item) =>
            new SimplifiedNLCloudFile
            {
                Id = item.CloudId.ToStringOrNullIfEmpty(),
                Name = IO.PathCombine(item.RelativePath, item.NameWithExtension),
                Path = item.Item.Path,
                Type = item.IsFolder ? CloudItemType.Folder : CloudItemType.File,
            };

        /// <summary>
        /// Only empties the thumbnail cache. A new render happens on the next RetrieveIcon, and it
        /// then rebuilds instead of reusing a cached image.
        /// </summary>
        private Task OnThumbnailsLoaded()
        {
            _imageSources.Clear();
            return Task.CompletedTask;
        }

        private InfoTypeStatusEnum GetInfoType()
        {
            if (IsFolderSelected)
            {
                return InfoTypeStatusEnum.Folder;
            }
            return InfoTypeStatusEnum.File;
        }

        /// <summary>
        /// Shows the current folder as a one-item selection only when its path starts with the
        /// container's decrypted path, compared case-insensitively. Each failed lookup returns
        /// silently and leaves the previous info shown.
        /// </summary>
        private async Task ParentFolderSelected()
        {
            if (string.IsNullOrEmpty(_navigator.CurrentFolder?.Path) ||
                string.IsNullOrEmpty(_currentContainer.Value?.DecryptedPath) ||
                !_navigator.CurrentFolder.Path.StartsWithInvariantCultureIgnoreCase(_currentContainer.Value.DecryptedPath))
            {
                return;
            }
            Locker? locker = _currentContainer.GetLocker();
            string? relativePath = IO.GetRelativePath(_currentContainer.Value.DecryptedPath, _navigator.CurrentFolder.Path);

            if (relativePath is null || locker is null)
            {
                return;
            }
            var result = await _lockerContentsService.GetExplorerItemByPath(locker.LockerId, _currentContainer.Value.DecryptedPath, relativePath);

            if (!result.Success)
            {
                return;
            }

            // File size is always shown here, and the size comes from the navigator's current
            // folder.
            await OnSelectionChanged(new List<FileExplorerItem>() {result.Value}, true, _navigator.CurrentFolder.GetItemSize());
        }

        /// <summary>
        /// An empty list returns before any state changes. Any exception, including one from a null
        /// list, is logged and the task still completes.
        /// </summary>
        private Task OnSelectionChanged(List<FileExplorerItem> items, bool showFileSize, long selectionSize)
        {
            try
            {
                if (items.Count == 0)
                {
                    return Task.CompletedTask;
                }

                // The popup is closed before the selection is swapped, so it is not left showing
                // data for the old items.
                ClosePopup();
                _selectedItems = items;
                _selectionSize = selectionSize;
                NotifyOfPropertyChange(() => IsMultiSelect);
                NotifyOfPropertyChange(() => AreFileDetailsShown);
                NotifyOfPropertyChange(() => IsLocalSynced);
                NotifyOfPropertyChange(() => IsOffloaded);
                NotifyOfPropertyChange(() => IsFolderSelected);

                SetupInfoToShow(showFileSize, selectionSize);
            }
            catch (Exception ex)
            {
                _logger.Error("Failed selected item info show:", ex, MelranexLoggerScope.CurrentActiveFile);
            }
            return Task.CompletedTask;
        }
        /// <summary>
        /// Runs in this order: name, size visibility, sub text, icon request, then status.
        /// AreFileStatusSwitchShown is raised last because it reads SyncStatus.
        /// </summary>
        private void SetupInfoToShow(bool isSizeVisible, long selectionSize)
        {
            ItemName = GetItemNameHeaderText();
            // Size is hidden whenever any selected item is offloaded, even when the caller asked
            // for it.
            IsSizeVisible = isSizeVisible && !IsAnyOffloaded;
            GetSubText(selectionSize);
            RetrieveIcon();
            SyncStatus = GetSyncStatus();
            NotifyOfPropertyChange(() => AreFileStatusSwitchShown);
        }

        /// <summary>
        /// Returns the first item's status when every item shares it. For example, one LocalSynced
        /// item and one CloudOnly item give two distinct keys, so the result is None.
        /// </summary>
        private FileStatus GetSyncStatus()
        {
            if (_selectedItems.FirstOrDefault() != null && SelectedItemsWithSameStatus())
            {
                return _selectedItems.First().SyncStatus;
            }
            return FileStatus.None;
        }

        /// <summary>
        /// A null item maps to a null key and counts as its own group, so one null item among files
        /// makes this false.
        /// </summary>
        private bool SelectedItemsAreSameType()
        {
            //this counts in accordance to distinct value
            var distinctItems = _selectedItems.DistinctBy(si => si?.Item.IsContainer);
            return distinctItems.Count() == 1;
        }

        /// <summary>
        /// An empty selection gives zero groups, so the result is false rather than true.
        /// </summary>
        private bool SelectedItemsWithSameStatus()
        {
            var distinctItems = _selectedItems.DistinctBy(si => si?.SyncStatus);
            return distinctItems.Count() == 1;
        }

        /// <summary>
        /// Zero items gives NoItemsSelected, one item gives its name or an empty string, and three
        /// items gives XItemsSelected formatted with 3.
        /// </summary>
        private string GetItemNameHeaderText()
        {
            if (_selectedItems.Count < 1)
            {
                return Strings.NoItemsSelected;
            }

            if (_selectedItems.Count == 1)
            {
                var firstSelected = _selectedItems.FirstOrDefault();
                return firstSelected?.Name ?? string.Empty;
            }
            return string.Format(Strings.XItemsSelected, _selectedItems.Count);
        }

        /// <summary>
        /// The detail fields are cleared first so values from the previous selection never carry
        /// over. A multi-selection shows only the formatted total size.
        /// </summary>
        private void GetSubText(long size)
        {
            DateModified = String.Empty;
            MediaFileDimensions = String.Empty;
            VideoLength = String.Empty;

            if (_selectedItems.Count < 1)
            {
                return;
            }

            var sizeString = size.FormatBytes();

            if (_selectedItems.Count > 1)
            {
                SubText = sizeString ?? "";
                return;
            }

            try
            {
                // Exactly one item is present here. An exception from the type lookup or the
                // details falls back to showing only the size.
                var firstItem = _selectedItems.Single();
                if (firstItem == null || firstItem.SyncStatus == FileStatus.Offloaded)
                {
                    return;
                }

                // Produces "<type> - <size>", using the folder type for containers and the file
                // type for files.
                SubText = firstItem.Item.IsContainer
                    ? TypeHelper.GetFolderType(firstItem.Item.Path) + " - " + sizeString
                    : TypeHelper.GetFileType(firstItem.Item.Path) + " - " + sizeString;
                
                GetItemDetails(firstItem);

            }
            catch(Exception )
            {
                SubText = sizeString;
            }
        }

        /// <summary>
        /// Fills the detail fields for one item. The modified date is loaded on demand. Shell
        /// properties are then read, and image dimensions take priority over media duration. Every
        /// exception is swallowed, so any field not reached stays empty.
        /// </summary>
        private void GetItemDetails(FileExplorerItem item)
        {
            try
            {
                if (item.DateModified == null)
                {
                    item.GetFileModifiedDate();
                }
                
                if (item.DateModified != null)
                {
                    DateModified = item.DateModified.Value.ToString("d", CultureInfo.CurrentCulture);
                }
                
                if (string.IsNullOrEmpty(item.Item?.Path))
                {
                    return;
                }
                using ShellObject shellObject = ShellObject.FromParsingName(item.Item.Path);

                PropertySystem system = shellObject.Properties.System;
                string dimensions = system.Image.Dimensions.Value;
                ulong? lengthInTicks = system.Media.Duration.Value;

                if (dimensions == null && !lengthInTicks.HasValue)
                {
                    return;
                }

                if (!String.IsNullOrEmpty(dimensions))
                {
                    MediaFileDimensions = dimensions;
                }
                else if (lengthInTicks.HasValue)
                {
                    // Media duration is in 100-nanosecond units, the same as TimeSpan ticks. For
                    // example, 900,000,000 ticks is 90 seconds and shows as 00:01:30.
                    VideoLength = TimeSpan.FromTicks((long) lengthInTicks.Value).ToString(@"hh\:mm\:ss");

                    // For video, the frame size is shown only when both width and height are
                    // present, for example "1920 x 1080".
                    if (system.Video?.FrameWidth?.Value.HasValue == true &&
                        system.Video?.FrameHeight?.Value.HasValue == true)
                    {
                        MediaFileDimensions = $"{system.Video.FrameWidth.Value} x {system.Video.FrameHeight.Value}";
                    }
                }
            }
            catch
            { }
        }

        /// <summary>
        /// Queues an icon request for the current selection. The timer is started only when it is
        /// not already running, so requests pushed during its interval share one render, which uses
        /// the newest request.
        /// </summary>
        private void RetrieveIcon()
        {
            var refreshType = IdentifyIconType();

            // The Locker case passes an empty array, which makes SetThumbnail show the locker info
            // icon.
            var itemStack = refreshType switch
            {
                SidebarIconRefreshType.Single => new[] { _selectedItems.First() },
                SidebarIconRefreshType.Multi => GetItemStack(_selectedItems.ToArray()),
                _ => Array.Empty<FileExplorerItem>()
            };

            _iconsUpdateStack.Push(new SidebarIconRefreshItem(refreshType, itemStack));

            if (_timer.Enabled)
            {
                return;
            }

            _timer.Stop();
            _timer.Start();
        }

        /// <summary>
        /// More than one item gives Multi, exactly one gives Single, and zero gives Locker.
        /// </summary>
        private SidebarIconRefreshType IdentifyIconType()
        {
            if (_selectedItems.Count > 1)
            {
                return SidebarIconRefreshType.Multi;
            }

            if (_selectedItems.Count == 1)
            {
                return SidebarIconRefreshType.Single;
            }

            return SidebarIconRefreshType.Locker;
        }

        /// <summary>
        /// Resets the preview size to the base size and then tries, in order: the cache, a single
        /// item's thumbnail, a composite stack icon, and finally the static multiple-selection
        /// image. A single item with no thumbnail falls through to the composite icon.
        /// </summary>
        private void SetThumbnail(FileExplorerItem[] items)
        {
            PreviewedDimensions = BaseIconSize;

            if (items.Length < 1 || items.All(i => i == null))
            {
                Icon = Properties.Resources.lockerInfoIcon.ToImageSource();
                return;
            }

            var cacheKey = GetSha1Hash(items);

            if (_imageSources.ContainsKey(cacheKey)
                && _imageSources.TryGetValue(cacheKey, out var source))
            {
                SetThumbnail(source);
                return;
            }

            if (items.Length == 1)
            {
                var itemThumbnail = GetItemThumbnail(items.First());
                if (itemThumbnail != null)
                {
                    _imageSources.Add(cacheKey, itemThumbnail);
                    SetThumbnail(itemThumbnail);
                    return;
                }
            }

            var multiselectIcon = MakeMultipleItemSelectionIcon(items);
            if (multiselectIcon != null)
            {
                _imageSources.Add(cacheKey, multiselectIcon);
                SetThumbnail(multiselectIcon);
                return;
            }

            Icon = Properties.Resources.multipleSelection.ToImageSource();
            
        }

        /// <summary>
        /// Freezing makes the image read-only so it can be used from threads other than the one
        /// that created it, which matters because the timer handler runs on a thread-pool thread. A
        /// null image leaves Icon unchanged, and exceptions are swallowed.
        /// </summary>
        public void SetThumbnail(ImageSource image)
        {
            try
            {
                if (image == null)
                {
                    return;
                }

                if (image.CanFreeze)
                {
                    image.Freeze();
                }
                Icon = image;
            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// Existing files get a shell thumbnail, and existing folders get a folder icon chosen by
        /// whether they have children. For items that don't exist, the item's own icon is used,
        /// falling back to a file-type icon.
        /// </summary>
        private ImageSource? GetItemThumbnail(FileExplorerItem item)
        {
            if (item.Item == null) return null;

            if (item.Item.Exists())
            {
                return !(item.Item is Folder folder)
                    ? IconManager.GetShellFileThumbnail(item.Item.Path, IconSize.Large)
                    : IconManager.ResolveFolderIcon(IconSize.Large, folder.AnyChildrenItems());
            }

            return item.Icon ?? IconManager.GetFileTypeIcon(item.Item.Path, IconSize.Large, item.Item.IsContainer);
        }

        private ImageSource? MakeMultipleItemSelectionIcon(FileExplorerItem[] items)
        {
            // At the base size, 128 / 128 * 5 gives an offset of 5. If PreviewedDimensions were
            // 256, the offset would be 10.
            var offset = Math.Round(PreviewedDimensions / (double) BaseIconSize * DefaultIconOffset, 0);
            return IconManager.GetRenderTargetBitmapFromControl(
                GetItemStackIcons(items),
                new Size(PreviewedDimensions, PreviewedDimensions),
                (int) offset
            );
        }

        private FileExplorerItem[] GetItemStack(FileExplorerItem[] items)
            => GetItemStack(items, MaxItemsInMultiselect);

        /// <summary>
        /// A selection of only files or only folders takes the first numItems. A mixed selection
        /// takes up to numItems - 1 folders and fills the rest with files. For example, 6 folders
        /// and 3 files give 4 folders and 1 file, while 2 folders and 7 files give 2 folders and 3
        /// files.
        /// </summary>
        private FileExplorerItem[] GetItemStack(FileExplorerItem[] items, int numItems)
        {
            if (!items.Any(i => i.Item is File) || !items.Any(i => i.Item is Folder))
            {
                return items.Take(numItems).ToArray();
            }

            var filesAndFolders = new List<FileExplorerItem>();
            filesAndFolders.AddRange(items.Where(i => i.Item is Folder).Take(numItems - 1));
            filesAndFolders.AddRange(items.Where(i => i.Item is File).Take(numItems - filesAndFolders.Count));
            return filesAndFolders.ToArray();
        }

        /// <summary>
        /// Thumbnails that come back null are kept in the array passed to the render call.
        /// </summary>
        private ImageSource[] GetItemStackIcons(FileExplorerItem[] items)
            => items
                .Select(GetItemThumbnail).ToArray();

        public Task HandleAsync(ParentContainerCollapsedMessage message, CancellationToken cancellationToken)
        {
            ParentCollapsed = message.Collapsed;
            return Task.CompletedTask;
        }

        /// <summary>
        /// Forwards the selected items' underlying Item objects and the original flag unchanged to
        /// the importer service.
        /// </summary>
        public async Task ExportDecrypted(bool original)
        {
            await _fileImporterService.Decrypt(_selectedItems.Select(item => item.Item).ToList(), original, AnalyticsCustomDim.DecryptedFolderIcon);
        }

        /// <summary>
        /// Joins the non-null paths one per line and hashes them as UTF-8 into 40 lowercase hex
        /// characters. The same paths in the same order give the same key, while a different order
        /// gives a different key.
        /// </summary>
        private static string GetSha1Hash(FileExplorerItem[] items)
        {
            using var sha1 = SHA1.Create();
            var builder = new StringBuilder();

            foreach (var item in items)
            {
                if (item?.Item != null)
                {
                    builder.AppendLine(item.Item.Path);
                }
            }

            var hashValue = sha1.ComputeHash(Encoding.UTF8.GetBytes(builder.ToString()));
            return BitConverter.ToString(hashValue).Replace("-", "").ToLowerInvariant();
        }

        /// <summary>
        /// Runs on a thread-pool thread as an async void handler. The finally block releases the
        /// semaphore on the early return as well.
        /// </summary>
        private async void OnSidebarIconRefreshTimer(object sender, ElapsedEventArgs e)
        {
            SidebarIconRefreshItem? refreshItem;

            // The timer is stopped before the pop, so a request pushed from here on finds it
            // disabled and RetrieveIcon restarts it for the next selection.
            if (sender is System.Timers.Timer timer)
            {
                timer.Stop();
            }

            try
            {
                await _iconRefreshSemaphore.WaitAsync();

                if (!_iconsUpdateStack.TryPop(out refreshItem))
                {
                    return;
                }

                // Older requests are discarded, so only the newest selection is rendered.
                _iconsUpdateStack.Clear();
            }
            finally
            {
                _iconRefreshSemaphore.Release();
            }

            SetThumbnail(refreshItem.Items);
        }

        /// <summary>
        /// Updates statuses by matching NameWithExtension only, using the first match. Items with
        /// no match keep their status, and no change notifications are raised here.
        /// </summary>
        public Task HandleAsync(LockerContentsReset message, CancellationToken cancellationToken)
        {
            foreach (var selectedItem in _selectedItems)
            {
                IndexFile? newIndexFile = message.Contents.FirstOrDefault(x => x.NameWithExtension == selectedItem.NameWithExtension);
                if (newIndexFile != null)
                {
                    selectedItem.SyncStatus = newIndexFile.Status;
                }
            }

            return Task.CompletedTask;
        }
    }
}
