/*
 * View-model base for one entry in a file explorer view. Its identity is fixed at construction,
 * and its bindable state raises change notifications through Caliburn.Micro's PropertyChangedBase.
 * Name parts and paths are copied from the ExplorerItemName and ExplorerItemPaths given to the
 * constructor and never change afterwards. CloudId, Opacity, Icon, SyncStatus and SyncError read
 * and write through protected virtual Get/Set pairs, so subclasses can redirect them. The
 * non-virtual Internal* helpers store the backing field and raise the change under the public
 * property name. ItemSize is a display string built lazily from SizeInBytes and cleared whenever
 * the byte size is set.
 */
using System;
using Caliburn.Micro;
using EvriLix.Data.Client.Models;
using EvriLix.Data.Enums;
using EvriLix.Data.Models;
using EvriLix.FileSystem.Shared.Structure;
using EvriLix.Core.Extensions;
using System.Windows.Media;
using System.Globalization;

namespace EvriLix.UIControls.Abstract
{
    public abstract class ExplorerItem : PropertyChangedBase
    {
        /// <summary>
        /// Cached formatted size; null means it must be rebuilt from _sizeInBytes on the next
        /// ItemSize read.
        /// </summary>
        private string _itemSize;
        private double _opacity;
        private ImageSource? _icon;
        private Guid _cloudId = Guid.Empty;
        private FileStatus _syncStatus;
        private string _syncError;
        private long _sizeInBytes;
        private bool _isSelected;

        private bool _renaming;
        private string _newName;

        private bool _thumbnailSet;

        private bool _isHidden;
        private bool _isReadOnly;
        private bool _isDropTarget;
        private bool _isDeleteInProgress;
        private bool _isPlaceholder;

        private string _daysRemaining;

        private ShareFileViaLinkData? _shareFileViaLinkData;

        private DateTime? _dateModified;

        public string Name { get; }
        public string NameWithExtension { get; }
        public string NameWithoutExtension { get; }
        public bool IsNameTruncated { get; }
        public string FolderPath { get; }
        public string RelativePath { get; }
        public string ParentLockerName { get; set; }
        public Guid ParentLockerId { get; set; }
        public FileStructureItem Item { get; }
        public string Type { get; }
        /// <summary>
        /// False when the constructor was given a null item.
        /// </summary>
        public bool IsFolder => Item?.IsContainer ?? false;
        public Guid CloudId => GetCloudId();

        /// <summary>
        /// Read-only; its text changes only after SizeInBytes is set, because that clears the
        /// cache.
        /// </summary>
        public string ItemSize => GetItemSize();
        public double Opacity
        {
            get => GetOpacity();
            set => SetOpacity(value);
        }

        public ImageSource? Icon
        {
            get => GetIcon();
            set => SetIcon(value);
        }

        public FileStatus SyncStatus
        {
            get => GetSyncStatus();
            set => SetSyncStatus(value);
        }

        public string SyncError
        {
            get => GetSyncError();
            set => SetSyncError(value);
        }

        public long SizeInBytes
        {
            get => _sizeInBytes;
            // Routes through SetSizeInBytes so the cached ItemSize text is dropped together with
            // the old size.
            set => SetSizeInBytes(value);
        }

        public bool IsSelected
        {
            get => _isSelected;
            set => Set(ref _isSelected, value);
        }

        public bool Renaming
        {
            get => _renaming;
            set => Set(ref _renaming, value);
        }

        public string NewName
        {
            get => _newName;
            set => Set(ref _newName, value);
        }

        public bool ThumbnailSet
        {
            get => _thumbnailSet;
            // Only subclasses set this directly; SetThumbnail sets it to true.
            protected set => Set(ref _thumbnailSet, value);
        }

        public bool IsHidden
        {
            get => _isHidden;
            set => Set(ref _isHidden, value);
        }

        public bool IsReadOnly
        {
            get => _isReadOnly;
            set => Set(ref _isReadOnly, value);
        }

        public bool IsDropTarget
        {
            get => _isDropTarget;
            set => Set(ref _isDropTarget, value);
        }

        public bool IsPlaceholder
        {
            get => _isPlaceholder;
            set => Set(ref _isPlaceholder, value);
        }

        public string DaysRemaining
        {
            get => _daysRemaining;
            set => Set(ref _daysRemaining, value);
        }

        public bool IsDeleteInProgress
        {
            get => _isDeleteInProgress;
            set => Set(ref _isDeleteInProgress, value);
        }

        public ShareFileViaLinkData? ShareFileViaLinkData
        {
            get => _shareFileViaLinkData;
            protected set => Set(ref _shareFileViaLinkData, value);
        }

        public DateTime? DateModified
        {
            get => _dateModified;
            set
            {
                Set(ref _dateModified, value);
                // DateModifiedString is computed from _dateModified and has no setter of its own,
                // so without this line bindings to it would keep the old text. It fires even when
                // Set found the value unchanged.
                NotifyOfPropertyChange(() => DateModifiedString);
            }
        }

        /// <summary>
        /// Format "g" gives the short date plus short time in the current culture; a null date
        /// yields an empty string.
        /// </summary>
        public string DateModifiedString => _dateModified is null ? string.Empty : _dateModified?.ToString("g", CultureInfo.CurrentCulture);

        protected ExplorerItem(ExplorerItemName itemName, ExplorerItemPaths itemPaths, FileStructureItem? item, string typeDescription)
        {
            Name = itemName.Name;
            NameWithExtension = itemName.NameWithExtension;
            NameWithoutExtension = itemName.NameWithoutExtension;
            IsNameTruncated = itemName.IsTruncated;
            FolderPath = itemPaths.FolderPath;
            RelativePath = itemPaths.RelativePath;
            Item = item;
            Type = typeDescription;
            // Items start fully opaque; the other fields keep their defaults, such as Guid.Empty
            // for the cloud id.
            _opacity = 1.0d;
        }

        protected virtual Guid GetCloudId() => _cloudId;

        /// <summary>
        /// Public and virtual so subclasses can intercept the change.
        /// </summary>
        public virtual void SetCloudId(Guid value) => InternalSetCloudId(value);

        /// <summary>
        /// Non-virtual, so an override of SetCloudId can call it to store the value without
        /// recursing into itself.
        /// </summary>
        protected void InternalSetCloudId(Guid value)
        {
            Set(ref _cloudId, value, nameof(CloudId));
        }

        protected virtual double GetOpacity() => _opacity;

        protected virtual void SetOpacity(double value) => InternalSetOpacity(value);

        protected void InternalSetOpacity(double value)
        {
            Set(ref _opacity, value, nameof(Opacity));
        }

        protected virtual ImageSource? GetIcon() => _icon;

        protected virtual void SetIcon(ImageSource? value) => InternalSetIcon(value);


        protected void InternalSetIcon(ImageSource? value)
        {
            try
            {
                // this is not great, but without this, we're getting access denied on 
                //the model that gets passed in from drag and drop to the ExplorerContainerView
                //Probably a DevExpress bug, which we will see if we can remove after upgrade
                if (value is null)
                {
                    // A null value returns before Set, so the current icon is kept and no change
                    // is raised.
                    return;
                }

                if (!value.IsFrozen)
                {
                    // A frozen Freezable becomes read-only and can be read from threads other than
                    // the one that created it.
                    value.Freeze();
                }

                // Notifies under Icon, so bindings re-read the property through the virtual
                // GetIcon.
                Set(ref _icon, value, nameof(Icon));
            }
            catch (Exception)
            {
                // ignored, this shouldn't really happen, but on rare occassions we have access denied when trying to freeze icon.
            }
        }

        /// <summary>
        /// Only call this method on User Interface thread when changing icon in a single thread. The method will not freeze an icon and will not trigger OnPropertyChanged event.
        /// However, drag and drop will not work on freshly set icon without freezing it, since the threads can't access DependencyObject in another thread.
        /// </summary>
        protected void QuietlySetIcon(ImageSource? value)
        {
            // Unlike InternalSetIcon, this accepts null and so can clear the icon.
            _icon = value;
        }


        protected virtual FileStatus GetSyncStatus() => _syncStatus;

        protected virtual void SetSyncStatus(FileStatus value) => InternalSetSyncStatus(value);


        protected void InternalSetSyncStatus(FileStatus value)
        {
            Set(ref _syncStatus, value, nameof(SyncStatus));
        }

        protected virtual string GetSyncError() => _syncError;

        protected virtual void SetSyncError(string value) => InternalSetSyncError(value);


        protected void InternalSetSyncError(string value)
        {
            Set(ref _syncError, value, nameof(SyncError));
        }

        protected virtual string GetItemSize()
        {
            if (_itemSize is null)
            {
                // FormatBytes runs once per size; later reads reuse the string until
                // SetSizeInBytes resets it.
                _itemSize = _sizeInBytes.FormatBytes();
            }

            return _itemSize;
        }

        public void SetSizeInBytes(long sizeInBytes)
        {
            Set(ref _sizeInBytes, sizeInBytes, nameof(SizeInBytes));
            // Notifying ItemSize here makes bindings read again, and that read rebuilds the text
            // from the new byte count.
            Set(ref _itemSize, null, nameof(ItemSize)); // In case the item size was cashed, reset it.
        }

        public virtual void SetThumbnail(ImageSource? value)
        {
            // Goes through the virtual SetIcon so subclass overrides apply. ThumbnailSet becomes
            // true even when the icon was null or could not be frozen and so stayed unchanged.
            SetIcon(value);
            ThumbnailSet = true;
        }

        public virtual void SetShareFileViaLinkData(ShareFileViaLinkData shareViaLinkData)
        {
            // The protected setter raises PropertyChanged through Set.
            ShareFileViaLinkData = shareViaLinkData;
        }
    }
}
