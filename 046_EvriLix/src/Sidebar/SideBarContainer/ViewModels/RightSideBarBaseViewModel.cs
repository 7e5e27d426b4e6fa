/*
 * An abstract base for right-sidebar screens. It manages one reusable status-info popup and wraps
 * MakeLocal and Offload in connectivity checks. The popup is fed by the virtual InfoType,
 * FileStatus and Icon, which derived classes can override, and is anchored to an element named
 * InfoImage in the view that raised the mouse event. ShowPopup, TogglePopup, ClosePopup and
 * HandleAsync all share the popup's IsOpen state. A handler on the owning window's Closing event
 * closes the popup along with the window.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Dynamic;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using Caliburn.Micro;
using EvriLix.Application.Abstract;
using EvriLix.Application.Utils;
using EvriLix.Core.Contracts;
using EvriLix.Data.Client.Contracts.Windows;
using EvriLix.Data.Client.Messages;
using EvriLix.Data;
using EvriLix.Data.Contracts;
using EvriLix.Data.Models.Cloud;
using EvriLix.Popup.Messages;
using EvriLix.Sidebar.LockerInfo.ViewModels;
using EvriLix.Sidebar.SideBarShared.Enums;
using EvriLix.Core.Enums;
using EvriLix.Core.Extensions;
using EvriLix.Data.Languages;

namespace EvriLix.Sidebar.SideBarContainer.ViewModels
{
    public abstract class RightSideBarBaseViewModel : Screen,
        IHandle<CloseActivePopupMessage>
    {
        /// <summary>
        /// This is null until the first ShowPopup; after that, one instance is reused for every
        /// show.
        /// </summary>
        private PopupStatusInfoViewModel? _popupStatusInfoViewModel;
        private readonly IWindowManager _windowManager;
        private readonly ICloudApp _cloudApp;
        private readonly IConnectivityClient _connectivityClient;
        private readonly IMessageDialogService _messageDialogService;

        /// <summary>
        /// The name looked up in the sender view's visual tree to find the popup's anchor element.
        /// </summary>
        private const string InfoImageName = "InfoImage";

        public virtual InfoTypeStatusEnum InfoType => InfoTypeStatusEnum.Default;
        public virtual FileStatusEnum FileStatus => FileStatusEnum.Undefined;

        public virtual ImageSource? Icon { get; set; }

        public RightSideBarBaseViewModel(IWindowManager windowManager, ICloudApp cloudApp, IConnectivityClient connectivityClient, IMessageDialogService messageDialogService)
        {
            _windowManager = windowManager;
            _cloudApp = cloudApp;
            _connectivityClient = connectivityClient;
            _messageDialogService = messageDialogService;
        }

        private void CreatePopup(FrameworkElement view)
        {
            _popupStatusInfoViewModel ??= new PopupStatusInfoViewModel();

            // If no element has this name, null is passed to Update unchanged.
            FrameworkElement? infoImageElement = VisualTreeElementsHelper.FindElementByName<FrameworkElement>(view, InfoImageName);
            _popupStatusInfoViewModel.Update(infoImageElement, Icon, InfoType, FileStatus);

            var window = Window.GetWindow(view);

            if (window != null)
            {
                // Removing the handler before adding it keeps one subscription per window across
                // repeated popups, and removing a handler that is absent has no effect.
                window.Closing -= ClosePopup;
                window.Closing += ClosePopup;
            }
        }

        private void ClosePopup(object? sender, CancelEventArgs e)
        {
            _popupStatusInfoViewModel?.Close();
        }

        public void ShowPopup(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // A sender that is not a FrameworkElement is ignored and no popup is shown.
            if (sender is not FrameworkElement view)
            {
                return;
            }

            CreatePopup(view);

            dynamic popupSettings = new ExpandoObject();
            popupSettings.Owner = System.Windows.Application.Current.MainWindow;
            _windowManager.ShowPopup(_popupStatusInfoViewModel, null, popupSettings);
            // This is non-null here because CreatePopup assigned it.
            _popupStatusInfoViewModel!.IsOpen = true;
        }

        public void TogglePopup(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // An open popup is hidden by setting IsOpen, without calling Close, and is not
            // reopened.
            if (_popupStatusInfoViewModel?.IsOpen == true)
            {
                _popupStatusInfoViewModel.IsOpen = false;
                return;
            }

            // ShowPopup never reads its event args, so passing null has no effect.
            ShowPopup(sender, e: null!);
        }

        /// <summary>
        /// Unlike the Closing handler and HandleAsync, this only clears IsOpen and does not call
        /// Close.
        /// </summary>
        public void ClosePopup()
        {
            if (_popupStatusInfoViewModel?.IsOpen == true)
            {
                _popupStatusInfoViewModel.IsOpen = false;
            }
        }

        public virtual async Task MakeLocal(Data.Recent item, IEnumerable<SimplifiedNLCloudFile>? files = null)
        {
            // If the item is already synced locally, it returns at once, before any connectivity
            // check or warning.
            if (item.SyncStatus.IsLocalSynced())
            {
                return;
            }

            // When the check reports no connection, a warning is shown and the download is not
            // started.
            if (!await _connectivityClient.IsInternetConnectionAvailable(userMustConfirmToContinueWork: true))
            {
                _messageDialogService.ShowWarningMessage(Strings.CannotDownloadLocker, string.Empty);
                return;
            }

            _cloudApp.MakeLocal(item, files);
        }

        /// <summary>
        /// Unlike MakeLocal, there is no sync-status check, so every call goes through the
        /// connectivity check.
        /// </summary>
        public virtual async Task Offload(Data.Recent item, IEnumerable<SimplifiedNLCloudFile>? files = null)
        {
            // If we can't verify the sync status of a locker then show a warning and don't offload it
            if (!await _connectivityClient.IsInternetConnectionAvailable(userMustConfirmToContinueWork: true))
            {
                _messageDialogService.ShowWarningMessage(Strings.CannotVerifyLockerSyncStatus, string.Empty);
                return;
            }
            _cloudApp.Offload(item, files);
        }

        public Task HandleAsync(CloseActivePopupMessage message, CancellationToken cancellationToken)
        {
            // Closes the popup only while it is open; ClosePopup() closes it whenever the window closes.
            if (_popupStatusInfoViewModel?.IsOpen == true)
            {
                // This returns the popup's own Close task, so the caller awaits the actual close.
                return _popupStatusInfoViewModel.Close();
            }

            return Task.CompletedTask;
        }
    }
}
