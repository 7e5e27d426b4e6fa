/*
 * Backs a modal dialog that invalidates the share link of a locker. DeleteLink records a button
 * event and calls the tray gRPC service with the temporary user id from the locker share data. On
 * success it records a success event and publishes a LockerShareUrlInvalidatedMessage constructed
 * with no arguments. On a failed result or an exception it records a failure and publishes a
 * warning toast instead. Whatever the outcome, IsBusy is cleared and the dialog closes with
 * DialogResult.None.
 */
using System;
using System.Threading.Tasks;
using Caliburn.Micro;
using JetBrains.Annotations;
using EvriLix.Core.Contracts.Share;
using EvriLix.Core.Topics.LockerShare;
using EvriLix.Data.Client.Enums;
using EvriLix.Data.Client.Messages;
using EvriLix.Data.Models;
using EvriLix.ShareUI.Messages;
using EvriLix.UICommon.Interfaces;
using EvriLix.UICommon.ViewModels.Modals;
using DialogResult = System.Windows.Forms.DialogResult;

namespace EvriLix.ShareUI.ViewModels {
    using EvriLix.ShareUI.Properties;

    public class DeleteSharedLockerLinkViewModel : ModalDialogScreen {
        private readonly IShareProcessTrayGrpcService _shareProcessTrayGrpcService;
        private readonly IShareLockerViaLinkEventsService _shareLockerViaLinkEventsService;
        private readonly IEventAggregator _eventAggregator;
        /// <summary>
        /// Only its TemporaryUserId is read; it selects which locker link the service invalidates.
        /// </summary>
        private readonly ShareLockerViaLinkData _shareViaLinkData;
        private bool _isBusy;
        
        public DeleteSharedLockerLinkViewModel(IShareProcessTrayGrpcService shareProcessTrayGrpcService,
                                             IShareLockerViaLinkEventsService shareLockerViaLinkEventsService,
                                             IDialogService dialogService,
                                             IEventAggregator eventAggregator, ShareLockerViaLinkData shareViaLinkData) : base(dialogService) {
            _shareViaLinkData = shareViaLinkData;
            _shareProcessTrayGrpcService = shareProcessTrayGrpcService;
            _shareLockerViaLinkEventsService = shareLockerViaLinkEventsService;
            _eventAggregator = eventAggregator;
        }


        public override DialogType DialogType => DialogType.DeleteModalLockerShareLink;

        public bool IsBusy {
            get => _isBusy;
            set => Set(ref _isBusy, value);
        }

        /// <summary>
        /// Invalidates link for a shared locker.
        /// </summary>
        public async Task DeleteLink() {
            // Set before any call so a bound view can show progress; the finally block resets it
            // on every path.
            IsBusy = true;
            try {
                _shareLockerViaLinkEventsService.DeleteLinkButton();
                var operation = await _shareProcessTrayGrpcService.InvalidateLockerShareUrl(
                    _shareViaLinkData.TemporaryUserId);
                if (!operation.Success) {
                    _shareLockerViaLinkEventsService.DeleteLinkFail();

                    await _eventAggregator.PublishOnUIThreadAsync(new BasicToastNotificationMessage(
                        Resources.FailedToDeleteLinkErrorMessage,
                        ToastNotificationResult.Warning
                    ));

                    // Returning here skips the success event and message, but finally still runs,
                    // so the dialog closes.
                    return;
                }

                _shareLockerViaLinkEventsService.DeleteLinkSuccess();

                await _eventAggregator.PublishOnUIThreadAsync(new LockerShareUrlInvalidatedMessage());
            } catch (Exception) {
                _shareLockerViaLinkEventsService.DeleteLinkFail();
                await _eventAggregator.PublishOnUIThreadAsync(new BasicToastNotificationMessage(
                    Resources.FailedToDeleteLinkErrorMessage,
                    ToastNotificationResult.Warning
                ));
            } finally {
                IsBusy = false;
                // Closing in finally means the dialog never waits for a retry; the user must
                // reopen it to try again.
                await Close(DialogResult.None);
            }
        }
    }
}
