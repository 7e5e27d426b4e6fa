/*
 * Shows a confirmation modal for removing one locker. The constructor captures the locker's id,
 * cloud flag, shared flag and a formatted title, and DeleteLocker later reads only those captured
 * values. DeleteLocker checks the typed word and calls the cloud or local delete on the injected
 * delete service. It closes the dialog on a failed result or an exception; on success it leaves
 * the dialog open. IsBusy blocks overlapping runs and is cleared by every call to Close.
 */
using Caliburn.Micro;
using EvriLix.Core.Contracts;
using EvriLix.Core.Extensions;
using EvriLix.Core.Functional;
using EvriLix.Data.Client.Contracts;
using EvriLix.Data.Client.Contracts.Windows;
using EvriLix.Data.Client.Enums;
using EvriLix.Data.Client.Messages;
using EvriLix.Data.Contracts;
using EvriLix.Data.Languages;
using EvriLix.Data.Lockers;
using EvriLix.Logging.Enums;
using EvriLix.Logging.Interfaces;
using EvriLix.Application;
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace EvriLix.Sidebar.LeftSideBar.ViewModels
{
    /// <summary>
    /// Modal that deletes talleto after the user types the confirmation word. It closes on a
    /// failed delete, on an exception, or when a LockerDeletionFinished message arrives.
    /// </summary>
    public class DeleteLockerViewModel : ModalDialogScreen, IHandle<LockerDeletionFinished>
    {
        private readonly IMessageDialogService _messageDialogService;

        private readonly ILockerDeleteService _lockerDeleteService;
        private readonly INavigator _navigator;
        private readonly IMelranexLogger _logger;

        private string _titleText;
        private string _userInput;
        private bool _isBusy;
        private bool _isShared;

        private Guid _lockerId;
        private bool _isCloudLocker;

        public DeleteLockerViewModel(IDialogService dialogService,
                                     IMessageDialogService messageDialogService,
                                     INavigator navigator,
                                     ILockerDeleteService lockerDeleteService,
                                     IMelranexLogger logger,
                                     Locker locker)
            : base(dialogService)
        {
            _logger = logger;
            _messageDialogService = messageDialogService;
            _navigator = navigator;
            _lockerDeleteService = lockerDeleteService;

            Initialize(locker);
        }

        public string TitleText
        {
            get => _titleText;
            set => Set(ref _titleText, value);
        }

        public string UserInput
        {
            get => _userInput;
            set => Set(ref _userInput, value);
        }

        public override DialogType DialogType => DialogType.DeleteLocker;

        public bool IsBusy
        {
            get => _isBusy;
            set => Set(ref _isBusy, value);
        }

        public bool IsShared
        {
            get => _isShared;
            set => Set(ref _isShared, value);
        }

        public async Task DeleteLocker()
        {
            // Re-entry guard: a second call while a delete is in progress returns at once, so
            // repeated clicks cannot start two deletes.
            if (IsBusy)
            {
                return;
            }

            IsBusy = true;

            try
            {
                // The typed text is compared with the localized Strings.Yes, ignoring case under
                // the invariant culture, so any casing of that word is accepted.
                if (!UserInput.Equals(Strings.Yes, StringComparison.InvariantCultureIgnoreCase))
                {
                    _messageDialogService.ShowWarningMessage(
                        Strings.IncorrectInput,
                        Strings.Incorrect);

                    // IsBusy is cleared on this early return and the dialog stays open, so the
                    // user can correct the input and try again.
                    IsBusy = false;

                    return;
                }

                // The cloud-or-local choice uses the flag captured in Initialize from
                // Locker.IsCloudLocker(), not a fresh check of the locker.
                var deleteResult = _isCloudLocker
                    ? await _lockerDeleteService.DeleteLockerCloud(_lockerId)
                    : await _lockerDeleteService.DeleteLockerLocally(_lockerId);

                // A non-empty Error means failure: the dialog is closed first and the error is
                // shown afterwards.
                if (!string.IsNullOrEmpty(deleteResult.Error))
                {
                    await Close(DialogResult.None);

                    _messageDialogService.ShowErrorMessage(deleteResult.Error);

                    return;
                }

                // On success the dialog is not closed here and IsBusy stays true, so further
                // clicks are ignored until Close runs, for example from HandleAsync.
                _navigator.ClearCurrentFriendlyPath();
            }
            catch (Exception e)
            {
                // Exceptions from the delete call or from Close inside the try are logged and
                // reported. Here the message is shown before the dialog closes, the reverse of the
                // failed-result order.
                _logger.Error("Delete locker failed.", e);
                _messageDialogService.ShowErrorMessage(Strings.DeleteLockerFailedTryAgain);
                await Close(DialogResult.None);
            }
        }

        public override async Task Close(DialogResult dialogResult = DialogResult.None)
        {
            // Because the reset happens here, every path that closes the dialog, including the
            // message handler, leaves IsBusy false.
            IsBusy = false;
            await base.Close(dialogResult);
        }

        public Task HandleAsync(LockerDeletionFinished message, CancellationToken cancellationToken) =>
            Close();

        private void Initialize(Locker locker)
        {
            // Only the id, cloud flag, shared flag and display name are read from the locker; the
            // Locker instance itself is not stored.
            _lockerId = locker.LockerId;
            _isCloudLocker = locker.IsCloudLocker();
            IsShared = locker.IsShared;
            TitleText = string.Format(Strings.DeleteLockerHeader, locker.NameUnextended());
            UserInput = string.Empty;
        }
    }
}
