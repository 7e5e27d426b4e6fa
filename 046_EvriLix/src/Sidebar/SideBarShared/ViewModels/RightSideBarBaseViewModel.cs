/*
 * Shows one status-info popup for a right-sidebar item and asks the tray cloud service to download
 * or offload a locker. ShowPopup and TogglePopup go through CreatePopup, which builds the popup
 * once and refreshes it from the overridable Icon, InfoType and FileStatus. The toggle, close and
 * message-handler paths all read that one popup's IsOpen.
 */
using System;
using System.ComponentModel;
using System.Dynamic;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Caliburn.Micro;
using EvriLix.Data.Client.Contracts.Windows;
using EvriLix.Data.Client.Messages;
using EvriLix.Data.Contracts;
using EvriLix.Data.Enums;
using EvriLix.Data.Languages;
using EvriLix.Data.Lockers;
using EvriLix.Data.Models.Cloud;
using EvriLix.Sidebar.LockerInfo.ViewModels;
using EvriLix.Sidebar.SideBarShared.Enums;
using EvriLix.Application.Utils;

namespace EvriLix.Sidebar.SideBarShared.ViewModels
{
    public abstract class RightSideBarBaseViewModel
        : Screen,
            IHandle<CloseActivePopupMessage>
    {
        /// <summary>
        /// Created on first show and reused afterwards; null until then, which every close path
        /// tolerates via null checks.
        /// </summary>
        private PopupStatusInfoViewModel _popupStatusInfoViewModel;
        private readonly IWindowManager _windowManager;
        private readonly IConnectivityClient _connectivityClient;
        private readonly IMessageDialogService _messageDialogService;
        private readonly ITrayCloudGrpcService _trayCloudGrpcService;
        private const string INFO_IMAGE_NAME = "InfoImage";

        public virtual InfoTypeStatusEnum InfoType => InfoTypeStatusEnum.Default;

        public virtual FileStatus FileStatus => FileStatus.Unknown;

        public virtual ImageSource Icon { get; set; }

        public RightSideBarBaseViewModel(
            IWindowManager windowManager,
            IConnectivityClient connectivityClient,
            IMessageDialogService messageDialogService,
            ITrayCloudGrpcService trayCloudGrpcService
        )
        {
            _windowManager = windowManager;
            _connectivityClient = connectivityClient;
            _messageDialogService = messageDialogService;
            _trayCloudGrpcService = trayCloudGrpcService;
        }

        private void CreatePopup(FrameworkElement view)
        {
            if (_popupStatusInfoViewModel is null)
            {
                _popupStatusInfoViewModel = new PopupStatusInfoViewModel();
            }

            // Passes the view's element named InfoImage with the subclass values, so each show
            // reflects current state.
            var stateImage = view.FindElementByName<FrameworkElement>(INFO_IMAGE_NAME);

            _popupStatusInfoViewModel.Update(stateImage, Icon, InfoType, FileStatus);

            var window = Window.GetWindow(view);
            if (window != null)
            {
                // Removing before adding keeps one subscription even when the popup is shown many
                // times from the same window.
                window.Closing -= ClosePopup;
                window.Closing += ClosePopup;
            }
        }

        /// <summary>
        /// Runs when the hosting window closes, so the popup does not outlive it.
        /// </summary>
        private void ClosePopup(object sender, CancelEventArgs e) => _popupStatusInfoViewModel?.Close();

        public async Task ShowPopup(object sender)
        {
            if (sender is FrameworkElement view)
            {
                CreatePopup(view);
                // Settings are dynamic so only Owner is supplied; the main window owns the popup.
                dynamic settings = new ExpandoObject();
                settings.Owner = System.Windows.Application.Current.MainWindow;
                await _windowManager.ShowPopupAsync(_popupStatusInfoViewModel, null, settings);
                // Marked open only after ShowPopupAsync completes, so a toggle during that await
                // still sees it closed.
                _popupStatusInfoViewModel.IsOpen = true;
            }
        }

        public async Task TogglePopup(object sender, MouseEventArgs a)
        {
            // A second toggle hides the open popup by clearing IsOpen rather than calling Close,
            // keeping the instance for reuse.
            if (_popupStatusInfoViewModel?.IsOpen == true)
            {
                _popupStatusInfoViewModel.IsOpen = false;
                return;
            }

            await ShowPopup(sender);
        }

        /// <summary>
        /// Unlike the window-closing handler, this only clears IsOpen and does nothing if no popup
        /// exists or it is closed.
        /// </summary>
        public void ClosePopup()
        {
            if (_popupStatusInfoViewModel?.IsOpen == true)
            {
                _popupStatusInfoViewModel.IsOpen = false;
            }
        }

        public virtual async Task MakeLocal(Locker item, SimplifiedNLCloudFile[] files = null)
        {
            // Without a connection a warning is shown and no service call is made; files null
            // passes through unchanged.
            if (!await _connectivityClient.IsInternetConnectionAvailable(true))
            {
                _messageDialogService.ShowWarningMessage(Strings.CannotDownloadLocker, string.Empty);
                return;
            }

            await _trayCloudGrpcService.Onload(item.LockerId, files);
        }

        public virtual async Task Offload(Locker item, SimplifiedNLCloudFile[] files = null)
        {
            if (!await _connectivityClient.IsInternetConnectionAvailable(true))
            {
                _messageDialogService.ShowWarningMessage(Strings.CannotVerifyLockerSyncStatus, string.Empty);
                return;
            }

            await _trayCloudGrpcService.Offload(item.LockerId, files);
        }

        public Task HandleAsync(CloseActivePopupMessage message, CancellationToken cancellationToken)
        {
            // Nothing to close yields a completed task; otherwise the caller awaits the popup's
            // own Close.
            if (_popupStatusInfoViewModel?.IsOpen != true)
            {
                return Task.CompletedTask;
            }

            return _popupStatusInfoViewModel.Close();
        }
    }
}
