/*
 * Backs a popup that explains sync states for a locker, folder or file. Update stores the anchor
 * element, icon, item kind and current FileStatus, then rebuilds StatusList with one
 * StatusInfoViewModel per state the item can have, with the current state first. When the view
 * loads, it receives this model through SetHooks so that it can close the popup and follow the
 * owning window. Close clears IsOpen before closing the screen.
 */
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;

using Caliburn.Micro;

using EvriLix.Data.Enums;
using EvriLix.Data.Languages;
using EvriLix.Sidebar.LockerInfo.Views;
using EvriLix.Sidebar.SideBarShared.Enums;

namespace EvriLix.Sidebar.LockerInfo.ViewModels
{
    public class PopupStatusInfoViewModel : Screen
    {
        /// <summary>
        /// Element the popup is anchored to; the view also uses it to find the owning window, so it
        /// must be set through Update before the view loads.
        /// </summary>
        private UIElement _placementTarget;
        private bool _isOpen;
        private FileStatus _fileStatus;
        private InfoTypeStatusEnum _type;
        private ImageSource _image;

        public UIElement PlacementTarget
        {
            get => _placementTarget;
            set => Set(ref _placementTarget, value);
        }

        public FileStatus FileStatus
        {
            get => _fileStatus;
            set => Set(ref _fileStatus, value);
        }

        public InfoTypeStatusEnum Type
        {
            get => _type;
            set => Set(ref _type, value);
        }

        public bool IsOpen
        {
            get => _isOpen;
            set => Set(ref _isOpen, value);
        }

        public ImageSource Image
        {
            get => _image;
            set => Set(ref _image, value);
        }

        /// <summary>
        /// Rebuilt on every Update, and every entry shares the single Image passed in.
        /// </summary>
        public BindableCollection<StatusInfoViewModel> StatusList { get; } = new BindableCollection<StatusInfoViewModel>();

        public PopupStatusInfoViewModel()
        {
        }

        /// <summary>
        /// Type and FileStatus are set before the list is built because AddStatusListItems reads
        /// these properties rather than taking arguments; calling Update again replaces the whole
        /// list.
        /// </summary>
        public void Update(UIElement placementTarget, ImageSource image, InfoTypeStatusEnum type, FileStatus fileStatus)
        {
            PlacementTarget = placementTarget;
            Image = image;
            Type = type;
            FileStatus = fileStatus;

            AddStatusListItems();
        }

        /// <summary>
        /// Passes this model to the view so it can subscribe to window and focus events that call
        /// Close; a view of any other type gets no hooks.
        /// </summary>
        protected override void OnViewLoaded(object view)
        {
            base.OnViewLoaded(view);

            (view as PopupStatusInfoView)?.SetHooks(this);
        }

        /// <summary>
        /// IsOpen is cleared first so anything bound to it sees the popup as shut before the screen
        /// itself is closed.
        /// </summary>
        public async Task Close()
        {
            IsOpen = false;

            await TryCloseAsync();
        }

        /// <summary>
        /// Locker and Folder share the folder layout; any other Type leaves the list empty after
        /// the clear.
        /// </summary>
        private void AddStatusListItems()
        {
            StatusList.Clear();

            switch (Type)
            {
                case InfoTypeStatusEnum.Locker:
                    AddFolderItems();
                    break;

                case InfoTypeStatusEnum.Folder:
                    AddFolderItems();
                    break;

                case InfoTypeStatusEnum.File:
                    AddFileItems();
                    break;
            }
        }

        /// <summary>
        /// None is treated like Synced, so an item with no status still lists Synced, Mixed and
        /// CloudOnly in that order.
        /// </summary>
        private void AddFolderItems()
        {
            StatusList.Clear();

            switch (FileStatus)
            {
                case FileStatus.Synced:
                case FileStatus.None:
                    InsertSyncedFolderItems();
                    break;

                case FileStatus.CloudOnly:
                    InsertOffloadedFolderItems();
                    break;

                case FileStatus.Mixed:
                    InsertMixedFolderItems();
                    break;
            }
        }

        /// <summary>
        /// Files have no Mixed layout, so with FileStatus.Mixed the list stays empty; there is no
        /// clear here because AddStatusListItems has already done it.
        /// </summary>
        private void AddFileItems()
        {
            switch (FileStatus)
            {
                case FileStatus.Synced:
                case FileStatus.None:
                    InsertSyncedFileItems();
                    break;

                case FileStatus.CloudOnly:
                    InsertOffloadedFileItems();
                    break;
            }
        }

        /// <summary>
        /// The current state comes first: Mixed, then Synced, then CloudOnly.
        /// </summary>
        private void InsertMixedFolderItems()
        {
            StatusList.Add(new StatusInfoViewModel(
                Strings.MixedItems,
                Strings.MixedItemsExplanation,
                Image,
                FileStatus.Mixed));

            StatusList.Add(new StatusInfoViewModel(
                Strings.SyncedItems,
                Strings.SyncedItemsExplanation,
                Image,
                FileStatus.Synced));

            StatusList.Add(new StatusInfoViewModel(
                Strings.CloudOnlyItems,
                Strings.CloudOnlyItemsExplanation,
                Image,
                FileStatus.CloudOnly));
        }

        /// <summary>
        /// CloudOnly first, then Mixed and Synced.
        /// </summary>
        private void InsertOffloadedFolderItems()
        {
            StatusList.Add(new StatusInfoViewModel(
                Strings.CloudOnlyItems,
                Strings.CloudOnlyItemsExplanation,
                Image,
                FileStatus.CloudOnly));

            StatusList.Add(new StatusInfoViewModel(
                Strings.MixedItems,
                Strings.MixedItemsExplanation,
                Image,
                FileStatus.Mixed));

            StatusList.Add(new StatusInfoViewModel(
                Strings.SyncedItems,
                Strings.SyncedItemsExplanation,
                Image,
                FileStatus.Synced));
        }

        private void InsertSyncedFolderItems()
        {
            StatusList.Add(new StatusInfoViewModel(
                Strings.SyncedItems,
                Strings.SyncedItemsExplanation,
                Image,
                FileStatus.Synced));

            StatusList.Add(new StatusInfoViewModel(
                Strings.MixedItems,
                Strings.MixedItemsExplanation,
                Image,
                FileStatus.Mixed));

            StatusList.Add(new StatusInfoViewModel(
                Strings.CloudOnlyItems,
                Strings.CloudOnlyItemsExplanation,
                Image,
                FileStatus.CloudOnly));
        }

        /// <summary>
        /// File lists have only two entries, with the current state first; here that is CloudOnly,
        /// then Synced.
        /// </summary>
        private void InsertOffloadedFileItems()
        {
            StatusList.Add(new StatusInfoViewModel(
                Strings.CloudOnlyItems,
                Strings.CloudOnlyItemsExplanation,
                Image,
                FileStatus.CloudOnly));

            StatusList.Add(new StatusInfoViewModel(
                Strings.SyncedItems,
                Strings.SyncedItemsExplanation,
                Image,
                FileStatus.Synced));
        }

        private void InsertSyncedFileItems()
        {
            StatusList.Add(new StatusInfoViewModel(
               Strings.SyncedItems,
               Strings.SyncedItemsExplanation,
               Image,
               FileStatus.Synced));

            StatusList.Add(new StatusInfoViewModel(
                Strings.CloudOnlyItems,
                Strings.CloudOnlyItemsExplanation,
                Image,
                FileStatus.CloudOnly));
        }
    }
}
