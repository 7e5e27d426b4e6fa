/*
 * Shows a freshly generated recovery key and saves it through the keychain service, in either a
 * first-creation or an update mode. Each show method picks the mode by storing a save callback and
 * a copy-analytics action, sets the texts and clears the error, then publishes an activation
 * message. Creation also points the screen navigator at the master password screen, and
 * deactivation points it back at logout. The key is generated when the view is ready and can be
 * copied from the view's field with a toast. Continue hands the key to the stored callback and
 * zeroes it on success.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Caliburn.Micro;
using Melranex.SecureData;
using EvriLix.Core.Contracts.Authentication;
using EvriLix.Core.Functional;
using EvriLix.Core.Keys;
using EvriLix.Core.Wrappers;
using EvriLix.Data.Client.Contracts.Windows;
using EvriLix.Data.Client.Enums.ScreenNavigation;
using EvriLix.Data.Client.Messages;
using EvriLix.Data.Client.Messages.ScreenNavigation;
using EvriLix.Data.Languages;
using EvriLix.Onboarding.Recovery.Views;
using EvriLix.SystemBase.Utils;

namespace EvriLix.Onboarding.Recovery.ViewModels
{
    [AppScope(Scope.Vl, false, AppUsing.Bu)]
    public class RecoveryViewModel : Screen
    {
        private readonly IEventAggregator _eventAggregator;
        private readonly IMessageDialogService _messageDialogService;
        private readonly IRecoveryKeyEventsWrapper _recoveryKeyEventsWrapper;
        private readonly IKeychainTrayGrpcService _keychainTrayGrpcService;

        /// <summary>
        /// The open toast, if any, kept so HideToast can close it before a new one opens or the
        /// screen leaves.
        /// </summary>
        private IToast _toast;
        /// <summary>
        /// Mode-specific save and copy handlers, set only by ShowOnRecoveryCreation or
        /// ShowOnRecoveryUpdate; Continue and Copy invoke whichever was stored last.
        /// </summary>
        private Func<byte[], Task<Result>> _saveCallback;
        private Action _copyAction;

        public RecoveryViewModel(
            IEventAggregator eventAggregator,
            IMessageDialogService messageDialogService,
            IRecoveryKeyEventsWrapper recoveryKeyEventsWrapper,
            IKeychainTrayGrpcService keychainTrayGrpcService)
        {
            _eventAggregator = eventAggregator;
            _messageDialogService = messageDialogService;
            _recoveryKeyEventsWrapper = recoveryKeyEventsWrapper;
            _keychainTrayGrpcService = keychainTrayGrpcService;
        }

        private string _subText;

        public string SubText
        {
            get => _subText;
            set => Set(ref _subText, value);
        }

        private string _headerText;

        public string HeaderText
        {
            get => _headerText;
            set => Set(ref _headerText, value);
        }

        private byte[] _recoveryKey = null;

        public byte[] RecoveryKey
        {
            get => _recoveryKey;
            set => Set(ref _recoveryKey, value);
        }

        private string _error;

        public string Error
        {
            get => _error;
            set => Set(ref _error, value);
        }

        /// <summary>
        /// Continue is allowed only when the user has confirmed and no save is running. Both
        /// setters below raise a change for it, because it is computed and has no notification of
        /// its own.
        /// </summary>
        public bool IsContinueEnabled => !IsBusy && Confirmation;

        private bool _confirmation;

        public bool Confirmation
        {
            get => _confirmation;
            set
            {
                Set(ref _confirmation, value);
                NotifyOfPropertyChange(nameof(IsContinueEnabled));
            }
        }

        private bool _isBusy;

        public bool IsBusy
        {
            get => _isBusy;
            set
            {
                Set(ref _isBusy, value);
                NotifyOfPropertyChange(nameof(IsContinueEnabled));
            }
        }

        /// <summary>
        /// Creation mode: saving creates the keychain, and copy analytics are sent without the
        /// update flag.
        /// </summary>
        public async Task ShowOnRecoveryCreation()
        {
            _recoveryKeyEventsWrapper.SendRecoveryKeyScreenToAnalytics();
            _saveCallback = CreateKeyChainOnSave;
            _copyAction = FirstRecoveryKeyCopy;
            HeaderText = Strings.RecoveryViewHeader;
            SubText = Strings.RecoveryViewSubHeader;
            Error = string.Empty;

            // Only creation sets the navigator's return target to the master password screen;
            // update mode leaves it as set elsewhere.
            await _eventAggregator.PublishOnUIThreadAsync(
                new SetScreenNavigatorActionsMessage(ReturnScreenType.MasterPassword));

            await _eventAggregator.PublishOnUIThreadAsync(new ActivateScreenMessage(this));
        }

        private Task<Result> CreateKeyChainOnSave(byte[] recoveryKeyBuffer)
        {
            return _keychainTrayGrpcService.CreateKeyChainOnRecoveryKeySaved(recoveryKeyBuffer);
        }

        private void FirstRecoveryKeyCopy()
        {
            _recoveryKeyEventsWrapper.SendRecoveryKeyCopyToAnalytics();
        }

        /// <summary>
        /// Update mode passes true to analytics, and its save callback updates an existing keychain
        /// with the new key.
        /// </summary>
        public async Task ShowOnRecoveryUpdate()
        {
            _recoveryKeyEventsWrapper.SendRecoveryKeyScreenToAnalytics(true);
            _saveCallback = UpdateKeyChainOnSave;
            _copyAction = UpdatedRecoveryKeyCopy;
            HeaderText = Strings.RecoveryViewHeader;
            SubText = Strings.RecoveryViewSubHeader;
            Error = string.Empty;
            await _eventAggregator.PublishOnUIThreadAsync(new ActivateScreenMessage(this));
        }

        private Task<Result> UpdateKeyChainOnSave(byte[] recoveryKeyBuffer)
        {
            return _keychainTrayGrpcService.UpdateKeychainWithNewRecoveryKey(recoveryKeyBuffer);
        }

        private void UpdatedRecoveryKeyCopy()
        {
            _recoveryKeyEventsWrapper.SendRecoveryKeyCopyToAnalytics(true);
        }

        protected override void OnViewReady(object view)
        {
            base.OnViewReady(view);
            // A new key is generated each time the view becomes ready, replacing whatever key was
            // held.
            RecoveryKey = RecoveryKeyGenerator.GnerateAlphanumericString();
        }

        private async Task ShowToast()
        {
            HideToast();

            // If the view is not a RecoveryView or has no key field, no toast is shown and _toast
            // stays null.
            FrameworkElement inputField = (GetView() as RecoveryView)?.RecoveryKeyField;
            if (inputField != null)
            {
                _toast = await _messageDialogService.ShowToast(inputField, Strings.KeyCopied);
            }
        }

        private void HideToast()
        {
            if (_toast == null)
            {
                return;
            }

            _toast.IsOpen = false;
            _toast = null;
        }

        protected override async Task OnDeactivateAsync(bool close, CancellationToken cancellationToken)
        {
            // Unticks the confirmation, which also disables Continue for the next showing.
            Confirmation = false;
            HideToast();
            Error = string.Empty;

            // Resets the navigator's return target to logout whichever mode was active.
            await _eventAggregator.PublishOnUIThreadAsync(
                new SetScreenNavigatorActionsMessage(ReturnScreenType.Logout));

            await base.OnDeactivateAsync(close, cancellationToken);
        }

        public async Task Copy()
        {
            // Returns silently when the view or its input box is missing, so no copy, toast or
            // analytics happen.
            if ((GetView() as RecoveryView)?.RecoveryKeyField?.InputField is not
                { } textBox)
            {
                return;
            }

            // Selecting all first makes the box's Copy put the whole key on the clipboard.
            textBox.SelectAll();

            textBox.Copy();
            await ShowToast();
            _copyAction.Invoke();
        }

        /// <summary>
        /// IsBusy disables Continue while the save runs, and the finally block re-enables it even
        /// when the callback throws.
        /// </summary>
        public async Task Continue()
        {
            IsBusy = true;

            try
            {
                Result result = await _saveCallback.Invoke(RecoveryKey);

                if (!result.Success)
                {
                    HideToast();
                    // On failure the key is kept, so the user can retry; an empty or null error
                    // falls back to the could-not-save text.
                    Error = string.IsNullOrEmpty(result.Error)
                        ? Strings.CouldNotSaveRecoveryInfo
                        : result.Error;
                    return;
                }

                // After a successful save, the key bytes are overwritten with zeros in place
                // before the reference is dropped.
                SecureByteArray.Zero(RecoveryKey);

                RecoveryKey = null;
            }
            finally
            {
                IsBusy = false;
            }
        }

        public async Task HotKeyPressed(object sender, KeyEventArgs e)
        {
            // Requires exactly Ctrl: Ctrl+Shift+C does not match, because Modifiers must equal
            // Control alone.
            if (e.Key == Key.C && Keyboard.Modifiers == ModifierKeys.Control)
            {
                await Copy();
                e.Handled = true;
            }
        }
    }
}
