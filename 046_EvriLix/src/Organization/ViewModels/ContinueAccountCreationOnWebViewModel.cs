/*
 * A screen with two exits, both of which ask for logout. Quitting first sets IsQuitting, so that
 * when the authenticator raises Unauthenticated, OnLoggedOut also asks for the window to close.
 * Continuing on the web opens a web address and logs out with the flag unset, so the window stays
 * open.
 */
using System.Diagnostics;
using System.Threading.Tasks;
using Caliburn.Micro;
using EvriLix.Core.Authentication;
using EvriLix.Core.UserSession;
using EvriLix.SystemBase.Utils;
using EvriLix.Shell.Messages;
using ActivateScreenMessage = EvriLix.Data.Client.Messages.ActivateScreenMessage;

namespace EvriLix.Organization.ViewModels
{
    [AppScope(Scope.Application, false)]
    public class ContinueAccountCreationOnWebViewModel : Screen
    {
        private readonly IEventAggregator _eventAggregator;

        private bool _isQuitting;

        public ContinueAccountCreationOnWebViewModel(
            IEventAggregator eventAggregator,
            IPersistedAuthenticator persistedAuthenticator)
        {
            _eventAggregator = eventAggregator;
            // The subscription is made once per instance; OnLoggedOut runs on every later logout,
            // whatever started it.
            persistedAuthenticator.Unauthenticated += OnLoggedOut;
        }

        public bool IsQuitting
        {
            get => _isQuitting;
            set => Set(ref _isQuitting, value);
        }

        public async Task Show()
        {
            await _eventAggregator.PublishOnUIThreadAsync(new ActivateScreenMessage(this));
        }

        public void ContinueOnWeb()
        {
            Process.Start("https://cloud.example/");
            // IsQuitting stays false here, so the logout that follows does not close the window.
            _eventAggregator.PublishOnUIThread(new LogoutRequestedMessage());
        }

        public void QuitApp()
        {
            // The flag is set before logout is published because OnLoggedOut reads it to decide
            // whether to close the window.
            IsQuitting = true;
            _eventAggregator.PublishOnUIThread(new LogoutRequestedMessage());
        }

        private void OnLoggedOut(object? sender, UserEventArgs e)
        {
            if (IsQuitting)
            {
                _eventAggregator.PublishOnUIThread(new WindowCloseRequestedMessage());
            }
        }
    }
}
