/*
 * Confirms leaving a locker before running a caller-supplied action on it. Show stores the locker,
 * fills the header with its unextended container name and publishes an activation for this screen.
 * LeaveLocker later passes that same locker to LeaveLockerAction, so both Show and the action must
 * be set before the user confirms. When RememberChoice is ticked, the setting that skips this
 * confirmation is saved before the action runs.
 */
using System;

using Caliburn.Micro;
using EvriLix.Core.Contracts;
using EvriLix.Core.Extensions;
using EvriLix.Data.Client.Abstract;
using EvriLix.Data.Client.Messages;
using EvriLix.Data.Languages;
using EvriLix.Data.Lockers;
using EvriLix.Services.LockerDialog.Messages;
using CloseDialogWindowMessage = EvriLix.Services.LockerDialog.Messages.CloseDialogWindowMessage;

namespace EvriLix.Services.LockerDialog.ViewModels
{
    public class LeaveLockerConfirmationViewModel : LockerDialogBaseViewModel
    {
        private readonly IEventAggregator _eventAggregator;
        private readonly IUserSettingsManager _userSettingsManager;

        private Locker _locker;

        private string _headerText;
        public string HeaderText
        {
            get => _headerText;
            set => Set(ref _headerText, value);
        }

        private bool _rememberChoice;
        public bool RememberChoice
        {
            get => _rememberChoice;
            set => Set(ref _rememberChoice, value);
        }

        /// <summary>
        /// Receives the locker that Show stored.
        /// </summary>
        public Action<Locker> LeaveLockerAction { get; set; }

        public LeaveLockerConfirmationViewModel(IEventAggregator eventAggregator, IUserSettingsManager userSettingsManager)
        {
            _eventAggregator = eventAggregator;
            _userSettingsManager = userSettingsManager;
        }

        public void LeaveLocker()
        {
            // Saves only when ticked, so an unticked box never clears a choice saved earlier.
            if (RememberChoice)
            {
                SaveChoice();
            }

            LeaveLockerAction.Invoke(_locker);
            Close();
        }

        private void SaveChoice()
        {
            _userSettingsManager.SetNoConfirmationForLeaveLocker(RememberChoice);
        }

        public override void Close()
        {
            // A container that hosts the dialog hears the message; the base close closes the screen and its window.
            _eventAggregator.PublishOnUIThread(new CloseDialogWindowMessage());
            base.Close();
        }

        public void Show(Locker locker)
        {
            _locker = locker;
            HeaderText = string.Format(Strings.LeaveLockerConfirmationHeader, locker.ContainerNameUnextended());
            // Published without the sub-dialog flag, so LockerSubDialogContainerViewModel ignores
            // this activation.
            _eventAggregator.PublishOnUIThread(new ActivateDialogWindowMessage(this));
        }
    }
}
