/*
 * Abstract base for rows in the file explorer list, extending ExplorerItem with sync-aware size
 * display, lazy size loading and icon handling from raw bytes. It also keeps the raw bytes that
 * each decoded icon came from. The drag, drop-target and column interfaces are implemented
 * explicitly, and each one simply forwards to the matching base-class member.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Media;
using EvriLix.Core.Extensions;
using EvriLix.Data.Client.Contracts.DragDrop;
using EvriLix.Data.Client.Models;
using EvriLix.Data.Enums;
using EvriLix.FileSystem.Shared.Structure;
using EvriLix.Services.DragDropService;
using EvriLix.UIControls.Abstract;
using EvriLix.Data.Contracts;
using EvriLix.FileSystem.Shared.Icons;

namespace EvriLix.FileExplorer.ViewModels
{
    public abstract class FileExplorerItem : ExplorerItem, IDragItem, IDropTargetItem, IDropTarget, IColumnProperties
    {
        /// <summary>
        /// Null until bytes are supplied, and an empty array after the icon has been cleared
        /// through SetIcon(null).
        /// </summary>
        private byte[] _iconBytes;

        protected FileExplorerItem(
            ExplorerItemName itemName,
            ExplorerItemPaths itemPaths,
            FileStructureItem fsItem,
            string typeDescription,
            bool isReadOnly)
            : base(
                itemName,
                itemPaths,
                fsItem,
                typeDescription
            )
        {
            IsReadOnly = isReadOnly;
        }

        public void GetFileModifiedDate()
        {
            DateModified = Item.GetFileModifiedDate();
        }

        /// <summary>
        /// A file listed before its content reached the disk has no size yet: it is read from the disk
        /// once the sync brings the file down.
        /// </summary>
        public void SetItemSizeIfUnset()
        {
            // A file that really holds 0 bytes keeps SizeInBytes at 0, so every call reads its
            // size from disk again.
            if (SizeInBytes == 0 && !IsFolder && Item.Exists())
            {
                SizeInBytes = Item.GetItemSize();
            }
        }

        public void UpdateNameTruncation()
        {
            NotifyOfPropertyChange(nameof(Name));
        }

        protected override void SetSyncStatus(FileStatus value)
        {
            // An unchanged status returns early, so a repeated status never reaches
            // InternalSetSyncStatus.
            if (SyncStatus == value)
            {
                return;
            }

            InternalSetSyncStatus(value);
        }

        protected override string GetItemSize()
        {
            // Don't show item size for containers and special cases
            return (Item?.IsContainer ?? false) || SyncStatus == FileStatus.CloudOnly
                ? string.Empty
                : base.GetItemSize();
        }

        protected override void SetIcon(ImageSource value)
        {
            base.SetIcon(value);

            // A non-null icon leaves the stored bytes and ThumbnailSet unchanged; only clearing
            // the icon resets them.
            if (value != null)
            {
                return;
            }

            _iconBytes = Array.Empty<byte>();
            ThumbnailSet = false;
        }

        public virtual void SetIconBytes(byte[] iconBytes)
        {
            _iconBytes = iconBytes;

            // Null bytes are stored as given and the current icon stays as it is.
            if (_iconBytes == null)
            {
                return;
            }

            var icon = IconManager.DecodeImage(_iconBytes);
            // Freezing makes the decoded WPF image read-only so it can be used from threads other
            // than the one that created it.
            icon.Freeze();

            InternalSetIcon(icon);
        }

        protected byte[] GetIconBytes()
        {
            return _iconBytes;
        }

        /// <summary>
        /// The explicit interface members below read the base-class properties, and IsDropTarget
        /// passes both get and set through.
        /// </summary>
        FileStructureItem IDragItem.Item => Item;
        string IDragItem.Name => Name;
        ImageSource IDragItem.Icon => Icon;

        FileStructureItem IDropTargetItem.Item => Item;
        bool IDropTarget.IsDropTarget
        {
            get => IsDropTarget;
            set => IsDropTarget = value;
        }

        string IColumnProperties.Name => Name;
        string IColumnProperties.ItemSize => ItemSize;
        string IColumnProperties.Type => Type;
        string IColumnProperties.DateModifiedString => DateModifiedString;
        long IColumnProperties.SizeInBytes => SizeInBytes;
        DateTime? IColumnProperties.DateModified => DateModified;
    }
}
