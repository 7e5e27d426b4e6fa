/*
 * Confirms removing one email's share access to a locker. Show keeps the locker and email, puts
 * both into the header and publishes an activation flagged as a sub-dialog, so
 * LockerSubDialogContainerViewModel hosts it. RemoveAccess saves the skip-confirmation setting
 * when RememberChoice is ticked, passes the stored pair to RemoveAccessAction and closes. A
 * CloseSubDialogWindowMessage then closes the container as well.
 */
using System;

using Caliburn.Micro;
using EvriLix.Core.Contracts;
using EvriLix.Core.Extensions;
using EvriLix.Data.Client.Abstract;
using EvriLix.Data.Languages;
using EvriLix.Data.Lockers;
using EvriLix.Services.LockerDialog.Messages;

namespace EvriLix.Services.LockerDialog.ViewModels
{
    public class RemoveShareAccessConfirmationViewModel : LockerDialogBaseViewModel
    {
        private readonly IEventAggregator _eventAggregator;
        private readonly IUserSettingsManager _userSettingsManager;

        private Locker _locker;
        private string _email;
        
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
        /// May be left null; RemoveAccess then only saves the choice and closes.
        /// </summary>
        public Action<Locker, string> RemoveAccessAction { get; set; }

        public RemoveShareAccessConfirmationViewModel(IEventAggregator eventAggregator, IUserSettingsManager userSettingsManager)
        {
            _eventAggregator = eventAggregator;
            _userSettingsManager = userSettingsManager;
        }

        public void RemoveAccess()
        {
            // Only a ticked box is saved, so unticking never clears a stored choice.
            if (RememberChoice)
            {
                SaveChoice();
            }

            RemoveAccessAction?.Invoke(_locker, _email);
            Close();
        }

        private void SaveChoice()
        {
            _userSettingsManager.SetNoConfirmationForShareRemoval(RememberChoice);
        }

        public void Show(Locker locker, string email)
        {
            _locker = locker;
            _email = email;
            // The format receives the email first and the unextended container name second.
            HeaderText = string.Format(Strings.RemoveUserFromSharesConfirmationHeader, email, locker.ContainerNameUnextended());
            // The true flag is what lets the sub-dialog container accept this activation.
            _eventAggregator.PublishOnUIThread(new ActivateDialogWindowMessage(this, true));
        }

        public override void Close()
        {
            // Pairs with the sub-dialog open: a sub-dialog container hears the message; the base
            // close closes the screen and the window that shows it.
            _eventAggregator.PublishOnUIThread(new CloseSubDialogWindowMessage());
            base.Close();
        }
    }
}
