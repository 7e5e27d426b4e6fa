/*
 * Backs a modal dialog that invalidates the share link for one file. DeleteLink records a button
 * event and asks the tray gRPC service to invalidate the URL, keyed by the link's temporary user
 * id. It then reports the outcome to the events service and, through the event aggregator, to the
 * UI: a warning toast on failure, or an invalidated message carrying the file id on success. A
 * failure returned by the service and a thrown exception are reported the same way, and the dialog
 * closes with DialogResult.None whatever the outcome.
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

    public class DeleteSharedFileLinkViewModel : ModalDialogScreen {
        private readonly IShareProcessTrayGrpcService _shareProcessTrayGrpcService;
        private readonly IShareFileViaLinkEventsService _shareFileViaLinkEventsService;
        private readonly IEventAggregator _eventAggregator;
        private readonly ShareFileViaLinkData _shareViaLinkData;
        /// <summary>
        /// Only used to tag the success message with the file whose link is gone; the invalidation
        /// call itself is keyed by the temporary user id instead.
        /// </summary>
        private readonly Guid _fileId;
        private bool _isBusy;
        
        public DeleteSharedFileLinkViewModel(IShareProcessTrayGrpcService shareProcessTrayGrpcService,
                                             IShareFileViaLinkEventsService shareFileViaLinkEventsService,
                                             IDialogService dialogService,
                                             IEventAggregator eventAggregator, ShareFileViaLinkData shareViaLinkData, Guid fileId) : base(dialogService) {
            _fileId = fileId;
            _shareViaLinkData = shareViaLinkData;
            _shareProcessTrayGrpcService = shareProcessTrayGrpcService;
            _shareFileViaLinkEventsService = shareFileViaLinkEventsService;
            _eventAggregator = eventAggregator;
        }

        [UsedImplicitly]
        public override DialogType DialogType => DialogType.DeleteModalFileShareLink;

        /// <summary>
        /// Raises change notification through Set, so a bound view can show the call in progress;
        /// it is true only between the start of DeleteLink and its finally block.
        /// </summary>
        public bool IsBusy {
            get => _isBusy;
            set => Set(ref _isBusy, value);
        }

        /// <summary>
        /// Invalidates link for a shared file.
        /// </summary>
        public async Task DeleteLink() {
            IsBusy = true;
            try {
                _shareFileViaLinkEventsService.DeleteLinkButton();
                var operation = await _shareProcessTrayGrpcService.InvalidateFileShareUrl(
                    _shareViaLinkData.TemporaryUserId);
                // A reported failure returns early, but the finally block still clears IsBusy and
                // closes the dialog.
                if (!operation.Success) {
                    _shareFileViaLinkEventsService.DeleteLinkFail();

                    await _eventAggregator.PublishOnUIThreadAsync(new BasicToastNotificationMessage(
                        Resources.FailedToDeleteLinkErrorMessage,
                        ToastNotificationResult.Warning
                    ));

                    return;
                }

                _shareFileViaLinkEventsService.DeleteLinkSuccess();

                await _eventAggregator.PublishOnUIThreadAsync(new FileShareUrlInvalidatedMessage(_fileId));
            } catch (Exception) {
                _shareFileViaLinkEventsService.DeleteLinkFail();
                await _eventAggregator.PublishOnUIThreadAsync(new BasicToastNotificationMessage(
                    Resources.FailedToDeleteLinkErrorMessage,
                    ToastNotificationResult.Warning
                ));
            } finally {
                // Runs on every path, including the early return, so the dialog never stays open
                // or busy after DeleteLink.
                IsBusy = false;
                await Close(DialogResult.None);
            }
        }
    }
}
