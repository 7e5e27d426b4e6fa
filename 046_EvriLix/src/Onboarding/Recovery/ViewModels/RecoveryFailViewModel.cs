/*
 * Login-scope screen for a failed keychain migration that offers three actions: retry the
 * migration through the cloud app, exit the application through the tray status service, or
 * contact support. Show does not switch screens itself; it publishes an activation message
 * carrying this instance on the UI thread, and whichever component handles ActivateScreenMessage
 * performs the switch.
 */
using System.Threading.Tasks;
using Caliburn.Micro;
using EvriLix.Core.Contracts;
using EvriLix.Core.Functional.Helpers;
using EvriLix.Core.Topics.KeyChainIdentityMigration;
using EvriLix.Data.Client.Messages;
using EvriLix.Services.IPC;
using EvriLix.SystemBase.Utils;

namespace EvriLix.Onboarding.Recovery.ViewModels
{
    [AppScope(Scope.Login, makeGlobal: false, appUsing: AppUsing.AllUI)]
    public class RecoveryFailViewModel : Screen
    {
        private readonly IEventAggregator            _eventAggregator;
        private readonly ICloudApp                   _cloudApp;
        private readonly IKeyChainIdentityMigrationEventsService _keyChainIdentityMigrationEventsService;
        private readonly ITrayAppStatusService       _trayAppStatusService;

        public RecoveryFailViewModel(IEventAggregator eventAggregator, ICloudApp cloudApp, IKeyChainIdentityMigrationEventsService keyChainIdentityMigrationEventsService, ITrayAppStatusService trayAppStatusService)
        {
            _eventAggregator = eventAggregator;
            _cloudApp = cloudApp;
            _keyChainIdentityMigrationEventsService = keyChainIdentityMigrationEventsService;
            _trayAppStatusService = trayAppStatusService;
        }

        public void TryAgain()
        {
            _cloudApp.RetryKeyChainMigration();
        }

        public void QuitApp()
        {
            _trayAppStatusService.ExitApp();
        }

        /// <summary>
        /// Notifies the migration events service first, then opens the support request page through
        /// the process helper, with an empty string filled into the description query value.
        /// </summary>
        public void ContactSupport()
        {
            _keyChainIdentityMigrationEventsService.ContactSupport();
            ProcessStartHelper.StartProcess(string.Format("https://support.example/hc/en-us/requests/new?nl_description={0}&utm_medium=app&utm_source=win", string.Empty), "", true);
        }

        public async Task Show()
        {
            await _eventAggregator.PublishOnUIThreadAsync(new ActivateScreenMessage(this));
        }
    }
}
